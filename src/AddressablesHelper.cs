using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Gets rid of objects that may have come from Addressables.
/// </summary>
public static class AddressablesHelper
{
    /// <summary>
    /// An instance Addressables made is released (which destroys it); anything else is destroyed.
    /// </summary>
    public static void DestroyRelease(GameObject gameObject)
    {
        if (!gameObject)
        {
            return;
        }

        if (!Addressables.ReleaseInstance(gameObject))
        {
            Object.Destroy(gameObject);
        }
    }
}
