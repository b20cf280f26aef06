using UnityEngine;

/// <summary>
/// The game's GameObject helpers.
/// </summary>
public static class GameObjectExtensions
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component ? component : gameObject.AddComponent<T>();
    }

    /// <summary>
    /// The component on the object itself, else on the nearest parent that has one.
    /// </summary>
    public static T GetComponentElseParent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component ? component : gameObject.GetComponentInParent<T>();
    }

    public static void DestroyRelease(this GameObject gameObject)
    {
        AddressablesHelper.DestroyRelease(gameObject);
    }
}
