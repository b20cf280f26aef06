using HawkNetworking;
using Rewired;
using UnityEngine;

/// <summary>
/// The ability of a clothing piece. Once the piece is worn (its CharacterCustomize is set),
/// OnClothesReady runs, then ClothingUpdate each frame with the wearer's input: a remote wearer
/// has no Rewired player and input off. The ability's state is a byte of custom bits that the
/// wearer or the server sets; each change runs OnCustomMaskUpdated. Taking the piece off (it is
/// destroyed) runs OnClothesDestroy.
/// </summary>
public abstract class ClothingCustom : MonoBehaviour
{
    [SerializeField]
    private string inputHintAction = "Character_Special_01";

    protected PlayerController playerController;

    protected ClothingPiece clothingPiece;

    private CharacterCustomize characterCustomize;

    private byte customMask;

    private bool bReady;

    private bool bAllowedCustom;

    protected abstract void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction);

    protected abstract void OnCustomMaskUpdated(byte customMask);

    protected virtual void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
    }

    protected virtual void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
    {
    }

    protected virtual void OnClothingAllowedCustomChanged(bool bAllowedCustom)
    {
    }

    protected virtual void OnDestroy()
    {
        if (bReady)
        {
            bReady = false;
            OnClothesDestroy(clothingPiece, characterCustomize);
        }
    }

    private void Update()
    {
        if (!bReady)
        {
            clothingPiece = GetComponentInParent<ClothingPiece>();
            characterCustomize = clothingPiece ? clothingPiece.GetCharacterCustomize() : null;
            if (!characterCustomize)
            {
                return;
            }

            bReady = true;
            FindPlayerController();
            OnClothesReady(clothingPiece, characterCustomize);
        }

        FindPlayerController();
        bool bAllowed = characterCustomize && characterCustomize.IsAllowedCustoms();
        if (bAllowed != bAllowedCustom)
        {
            bAllowedCustom = bAllowed;
            OnClothingAllowedCustomChanged(bAllowed);
        }

        PlayerControllerInputManager inputManager = playerController && playerController.IsLocal() ? playerController.GetPlayerControllerInputManager() : null;
        Player player = inputManager ? inputManager.GetRewiredPlayer() : null;
        PlayerControllerInteractor interactor = playerController ? playerController.GetPlayerControllerInteractor() : null;
        ClothingUpdate(player, player != null && inputManager.IsGameplayInputEnabled(), interactor && interactor.HasEnteredAction());
    }

    // The wearer's controller reaches the character a little after it spawns.
    private void FindPlayerController()
    {
        if (!playerController && characterCustomize)
        {
            PlayerCharacter playerCharacter = characterCustomize.GetComponentInParent<PlayerCharacter>();
            playerController = playerCharacter ? playerCharacter.GetPlayerController() : null;
        }
    }

    protected bool IsServer()
    {
        return HawkNetworkManager.DefaultInstance.IsServer();
    }

    protected bool IsOwner()
    {
        return playerController && playerController.IsLocal();
    }

    protected bool IsAllowedCustom()
    {
        return bReady && bAllowedCustom;
    }

    protected string GetInputHintActionIDStr()
    {
        return inputHintAction;
    }

    protected int GetInputHintActionID()
    {
        return ReInput.mapping.GetActionId(inputHintAction);
    }

    protected byte GetCustomMask()
    {
        return customMask;
    }

    protected bool GetCustomBit(int bit)
    {
        return (customMask & (1 << bit)) != 0;
    }

    protected void SetCustomBit(int bit, bool bValue)
    {
        SetCustomMask((byte)(bValue ? customMask | (1 << bit) : customMask & ~(1 << bit)));
    }

    /// <summary>
    /// Only the wearer or the server sets the mask. In the game the change goes to every peer;
    /// this machine is the only one.
    /// </summary>
    protected void SetCustomMask(byte customMask)
    {
        if ((!IsOwner() && !IsServer()) || this.customMask == customMask)
        {
            return;
        }

        this.customMask = customMask;
        OnCustomMaskUpdated(customMask);
    }
}
