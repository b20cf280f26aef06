using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// The stage a customize shop shows a vehicle on, away from the world, with the shop's UI for the
/// local driver. The UI is the shop's override prefab when it gives one, else the display's own.
/// </summary>
public class VehicleCustomizeShopDisplay : MonoBehaviour
{
    [SerializeField]
    private AssetReference uiPrefab;

    private AssetReference overrideUIPrefab;

    private IVehicleCustomizeShop shop;

    private PlayerController playerController;

    private PlayerVehicle playerVehicle;

    private GameObject activeUI;

    public void SetOverridePrefabUI(AssetReference overrideUIPrefab)
    {
        this.overrideUIPrefab = overrideUIPrefab;
    }

    public void StartCustomize(IVehicleCustomizeShop shop, PlayerController playerController, PlayerVehicle playerVehicle)
    {
        this.shop = shop;
        this.playerController = playerController;
        this.playerVehicle = playerVehicle;

        AssetReference prefab = overrideUIPrefab != null && overrideUIPrefab.RuntimeKeyIsValid() ? overrideUIPrefab : uiPrefab;
        if (prefab == null || !prefab.RuntimeKeyIsValid())
        {
            return;
        }

        prefab.InstantiateAsync(transform).Completed += x =>
        {
            if (x.Status != AsyncOperationStatus.Succeeded)
            {
                return;
            }

            // Stopped, or started for someone else, while the UI was loading.
            if (this.shop != shop || this.playerController != playerController || activeUI)
            {
                x.Result.DestroyRelease();
                return;
            }
            activeUI = x.Result;
        };
    }

    public void StopCustomize(IVehicleCustomizeShop shop, PlayerController playerController, PlayerVehicle playerVehicle)
    {
        if (this.shop != shop || this.playerController != playerController || this.playerVehicle != playerVehicle)
        {
            return;
        }

        this.shop = null;
        this.playerController = null;
        this.playerVehicle = null;
        if (activeUI)
        {
            activeUI.DestroyRelease();
            activeUI = null;
        }
    }
}
