/*
 * Puts a fixed helmet on a space player by writing the helmet's GUID and primary colour into the
 * player's save data. The matching unlocked hat in the wardrobe takes the same colour, and the
 * player is then synced to clients. Nothing happens without a helmet prefab, a
 * SpacePlayerController or save data.
 */
using UnityEngine;

public class SpaceBugNest_WormCave_ChangeHelmet : MonoBehaviour
{
    [SerializeField]
    ClothingHat helmetPrefab;

    public void ApplyHelmet(PlayerController controller)
    {
        if (helmetPrefab == null)
            return;

        var spaceController = controller as SpacePlayerController;
        if (spaceController)
        {
            var saveData = spaceController.GetSaveSpacePlayer();
            if (saveData != null)
            {
                saveData.currentHelmetGuid = helmetPrefab.GetGUIDString();
                saveData.currentHelmetColor = helmetPrefab.GetPrimaryColor();

                var wardrobeData = spaceController.GetPlayerPersistentData().WardrobeData.GetUnlockedClothingData(ClothingSelectionType.HAT);
                for (int i = 0; i < wardrobeData.Count; i++)
                {
                    var wardrobePiece = wardrobeData[i];
                    if (wardrobePiece.clothingPrefabGUID.ToString() == saveData.currentHelmetGuid)
                    {
                        // The entry is read, changed and stored back by index; only the first
                        // matching hat is updated.
                        var newPiece = wardrobeData[i];
                        newPiece.clothingPrimaryColor = helmetPrefab.GetPrimaryColor();
                        wardrobeData[i] = newPiece;
                        break;
                    }
                }

                spaceController.ClientSyncSpacePlayer();
            }
        }
    }
}
