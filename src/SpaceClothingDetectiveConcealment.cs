/*
 * Lets the wearer spawn a concealment object at their chest, once per time the clothing becomes
 * ready. The local hint appears when customisation is allowed, input is free, bit 0 is clear and
 * the ragdoll is active. Pressing the action hides the hint and sets bit 0. The server sees the
 * bit in `OnCustomMaskUpdated` and spawns the prefab. `bPendSpawn` limits this to one spawn until
 * `OnClothesReady` resets both the flag and the bit. The spawn callback hands the result to the
 * wearer's player controller, or destroys it if the wearer is gone or it is not a
 * `PlayerConcealment`.
 */
using HawkNetworking;
using Rewired;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

public class SpaceClothingDetectiveConcealment : ClothingCustom
{
    [SerializeField]
    private LocalizedString spawnFrogText;

    [SerializeField]
    private AssetReference concealmentPrefab;

    /// <summary>
    /// Looked up on the wearer in `OnClothesReady`. If it is null, the ragdoll check in
    /// `ClothingUpdate` is skipped.
    /// </summary>
    private RagdollController ragdollController;

    /// <summary>
    /// Set as soon as a spawn is attempted, even if the prefab or bone turns out to be missing. No
    /// retry happens until `OnClothesReady` clears it.
    /// </summary>
    private bool bPendSpawn;

    /// <summary>
    /// Tracks what was last requested from the input hint, so `SetInputHintVisible` can skip
    /// repeated add or remove calls.
    /// </summary>
    private bool bInputHintVisible;

    protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
    {
        bool bShowInputHint = IsAllowedCustom() && bInputEnabled && !bInEnteredAction && !GetCustomBit(0);
        
        // While the ragdoll is not active, the hint is withheld even if every other condition
        // holds.
        if (ragdollController && !ragdollController.IsActiveRagdoll())
        {
            bShowInputHint = false;
        }
        SetInputHintVisible(bShowInputHint);
    }

    protected override void OnCustomMaskUpdated(byte customMask)
    {
        // `bPendSpawn` stops repeated mask updates with bit 0 still set from spawning more
        // objects.
        if (GetCustomBit(0) && IsServer() && !bPendSpawn)
        {
            SpawnConcealment();
        }
    }

    private void SpawnConcealment()
    {
        CharacterCustomize characterCustomize = clothingPiece.GetCharacterCustomize();
        if (!characterCustomize)
        {
            return;
        }
        
        bPendSpawn = true;
        if(concealmentPrefab != null && concealmentPrefab.RuntimeKeyIsValid())
        {
            // The object is spawned at the position of the wearer's chest bone.
            Transform chest = characterCustomize.GetBone("Chest");
            
            if (chest)
            {
                NetworkPrefab.SpawnNetworkPrefab(
                    concealmentPrefab,
                    x =>
                    {
                        PlayerConcealment playerConcealment = x as PlayerConcealment;
                        // `bPendSpawn` is checked again when the callback runs. If it was cleared
                        // by `OnClothesReady` in the meantime, the object is treated as unwanted
                        // and destroyed below.
                        if (playerConcealment && bPendSpawn)
                        {
                            // If the wearer's object has been deactivated since the request, the
                            // new concealment is destroyed rather than assigned.
                            if (gameObject.activeInHierarchy)
                            {
                                playerConcealment.ServerAssignPlayerController(playerController);
                            }
                            else
                            {
                                playerConcealment.networkObject.Destroy();
                            }
                        }
                        else if (x)
                        {
                            x.networkObject.Destroy();
                        }
                    },
                    chest.position,
                    Quaternion.AngleAxis(chest.eulerAngles.y, Vector3.up));
            }
        }
    }

    protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesReady(clothingPiece, characterCustomize);

        ragdollController = characterCustomize.GetComponent<RagdollController>();
        SetCustomBit(0, false);
        bPendSpawn = false;
        SetInputHintVisible(false);
        bInputHintVisible = false;
    }

    protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
        base.OnClothesDestroy(clothingPiece, characterCustomize);
        SetInputHintVisible(false);
        SetCustomBit(0, false);
        bInputHintVisible = false;
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        SetInputHintVisible(false);
    }

    private void OnDisable()
    {
        SetInputHintVisible(false);
    }

    private void SetInputHintVisible(bool bVisible)
    {
        // The guard compares against the last request, not the hint system's real state. It is
        // updated even on non-local peers where nothing is shown.
        if (bInputHintVisible == bVisible)
        {
            return;
        }
        bInputHintVisible = bVisible;
        if (playerController && playerController.IsLocal())
        {
            PlayerControllerInputHint inputHint = playerController.GetPlayerControllerInputHint();
            if (inputHint)
            {
                if (bVisible)
                {
                    inputHint.AddHint(this, GetInputHintActionIDStr(), spawnFrogText.GetLocalizedString(), OnAction);
                }
                else
                {
                    inputHint.RemoveHint(this, GetInputHintActionIDStr());
                }
            }
        }
    }

    private void OnAction(InputHintData hintData, Player player)
    {
        if (player.GetButtonDown(GetInputHintActionID()))
        {
            // Hides the hint at once, without waiting for the next `ClothingUpdate`.
            SetInputHintVisible(false);
            SetCustomBit(0, true);
        }
    }
}
