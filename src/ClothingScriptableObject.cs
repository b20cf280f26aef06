using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A set of clothing prefabs to dress characters from.
/// </summary>
public class ClothingScriptableObject : ScriptableObject
{
    [SerializeField]
    private AssetReference[] clothingPrefabs;

    /// <summary>
    /// One of the prefabs, picked at random; null when there are none.
    /// </summary>
    public AssetReference GetRandomClothing()
    {
        if (clothingPrefabs == null || clothingPrefabs.Length == 0)
        {
            return null;
        }

        return clothingPrefabs[Random.Range(0, clothingPrefabs.Length)];
    }
}
