using System.Collections.Generic;

/// <summary>
/// The game's list helpers: removing without shifting, when the order does not matter.
/// </summary>
public static class ListExtensions
{
    /// <summary>
    /// Removes the first item equal to item by moving the last item into its place; false when there
    /// is none.
    /// </summary>
    public static bool RemoveSwapBack<T>(this List<T> list, T item)
    {
        int index = list.IndexOf(item);
        if (index < 0)
        {
            return false;
        }

        list.RemoveSwapBack(index);
        return true;
    }

    /// <summary>
    /// Removes the item at index by moving the last item into its place.
    /// </summary>
    public static void RemoveSwapBack<T>(this List<T> list, int index)
    {
        int last = list.Count - 1;
        list[index] = list[last];
        list.RemoveAt(last);
    }
}
