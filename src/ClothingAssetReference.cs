using System;
using UnityEngine.AddressableAssets;

/// <summary>
/// A clothing prefab's Addressables key, with the clothing GUID that saves and clothing data use.
/// The key is the asset GUID, so both are the same value.
/// </summary>
[Serializable]
public class ClothingAssetReference : AssetReference
{
    public Guid clothingGuid;

    public ClothingAssetReference(string guid) : base(guid)
    {
        Guid.TryParse(guid, out clothingGuid);
    }
}
