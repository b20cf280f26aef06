using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// The clothing the game knows, looked up by the prefab's Addressables key.
/// </summary>
public class ClothingManager : UnitySingleton<ClothingManager>
{
    [SerializeField]
    private ClothingAssetReference[] clothingReferences;

    [SerializeField]
    private ClothingScriptableObject npcClothing;

    /// <summary>
    /// What characters that are not players are dressed in.
    /// </summary>
    public ClothingScriptableObject GetNPCClothing()
    {
        return npcClothing;
    }

    /// <summary>
    /// The known clothing with the same key as the reference, or null when it is not known.
    /// </summary>
    public ClothingAssetReference GetClothingReference(AssetReference assetReference)
    {
        if (assetReference == null)
        {
            return null;
        }

        foreach (ClothingAssetReference clothingReference in clothingReferences)
        {
            if (clothingReference != null && clothingReference.AssetGUID == assetReference.AssetGUID)
            {
                return clothingReference;
            }
        }

        return null;
    }
}
