using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A clothing reward: the client of the rewarded player unlocks the piece in its wardrobe.
/// </summary>
public class RewardClothesData : RewardData, IRewardLocal
{
    [SerializeField] private ClothingSelectionType selectionType;
    [SerializeField] private AssetReference clothing;
    [SerializeField] private Color primaryColor = Color.white;

    public void RewardLocal(PlayerController playerController)
    {
        if (!playerController || !System.Guid.TryParse(clothing.AssetGUID, out System.Guid guid))
            return;

        var unlocked = playerController.GetPlayerPersistentData().WardrobeData.GetUnlockedClothingData(selectionType);
        if (!unlocked.Exists(x => x.clothingPrefabGUID == guid))
            unlocked.Add(new ClothingPieceData() { clothingPrefabGUID = guid, clothingPrimaryColor = primaryColor });
    }
}
