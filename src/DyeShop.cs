using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// A shop that dyes a player's clothes, one player at a time. Opening it shows the preview
/// character dressed as the player is, and the player's dye screen (the one on their UI, else
/// one made from dyeClothesUIPrefab). Buying pays the cost from the player's money and lets the
/// screen apply the dye; cancelling leaves the clothes as they were.
/// </summary>
public class DyeShop : MonoBehaviour
{
    [SerializeField]
    private int cost = 50;

    [SerializeField]
    private CharacterUIRenderer characterUIRenderer;

    [SerializeField]
    private AssetReference dyeClothesUIPrefab;

    private PlayerController activePlayerController;

    private UIPlayerBasedShopDyeClothesBase activeUI;

    public int GetCost()
    {
        return cost;
    }

    public bool IsInUse()
    {
        return activePlayerController;
    }

    /// <summary>
    /// Whether the player in the shop wears an outfit (a piece in the Unique slot), which is dyed
    /// as a whole.
    /// </summary>
    public bool IsWearingOutfit()
    {
        return activePlayerController && activePlayerController.GetPlayerPersistentData().CurrentClothes.GetPiece(ClothingSelectionType.Unique).clothingPrefabGUID != Guid.Empty;
    }

    public void OpenDyeShop(PlayerController playerController)
    {
        if (!playerController || !playerController.IsLocal() || IsInUse())
        {
            return;
        }

        activePlayerController = playerController;
        if (characterUIRenderer)
        {
            characterUIRenderer.gameObject.SetActive(true);
            if (characterUIRenderer.GetCharacterCustomize())
            {
                characterUIRenderer.GetCharacterCustomize().SetClothesData(playerController.GetPlayerPersistentData().CurrentClothes);
            }
        }

        UIPlayerBasedShopDyeClothesBase ui = playerController.GetComponentInChildren<UIPlayerBasedShopDyeClothesBase>(true);
        if (ui)
        {
            ShowUI(ui);
            return;
        }

        PlayerControllerUI playerControllerUI = playerController.GetPlayerControllerUI();
        if (playerControllerUI && dyeClothesUIPrefab != null && dyeClothesUIPrefab.RuntimeKeyIsValid())
        {
            playerControllerUI.CreateUIOnGameplayCanvas(dyeClothesUIPrefab, created => ShowUI(created as UIPlayerBasedShopDyeClothesBase));
        }
    }

    private void ShowUI(UIPlayerBasedShopDyeClothesBase ui)
    {
        if (!ui || !activePlayerController)
        {
            return;
        }

        activeUI = ui;
        ui.Show(this, characterUIRenderer);
    }

    public void Buy(PlayerController playerController)
    {
        if (!playerController || playerController != activePlayerController)
        {
            return;
        }

        PlayerControllerEmployment employment = playerController.GetPlayerControllerEmployment();
        if (cost > 0 && (!employment || employment.GetLocalMoney() < cost))
        {
            Debug.Log(playerController.name + " cannot pay " + cost + " for the dye");
            return;
        }

        if (cost > 0)
        {
            employment.UpdateMoney(-cost);
        }

        if (activeUI)
        {
            activeUI.OnApplyDye();
        }

        Debug.Log(playerController.name + " bought the dye for " + cost);
        Close();
    }

    public void CancelDyeShop(PlayerController playerController)
    {
        if (playerController && playerController == activePlayerController)
        {
            Close();
        }
    }

    private void Close()
    {
        if (activeUI)
        {
            activeUI.Hide();
        }

        if (characterUIRenderer)
        {
            characterUIRenderer.gameObject.SetActive(false);
        }

        activeUI = null;
        activePlayerController = null;
    }
}
