/*
 * Lets developers switch prefabs on and off at fixed spawn points, grouped into titled menus.
 * Turning an item on loads its Addressable prefab asynchronously under its spawn transform, and
 * turning it off releases the instance. The completion handler checks bOn again, so a toggle made
 * mid-load still wins. The MonoBehaviour only exposes the menus.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using HawkNetworking;

[System.Serializable]
internal class DeveloperObjectManagerItem
{
    public string itemName;
    public AssetReference prefabReference;
    public Transform spawnTransform;

    [System.NonSerialized]
    private GameObject instance;

    [System.NonSerialized]
    private bool bLoading;

    [System.NonSerialized]
    private bool bOn;

    public bool IsOn()
    {
        return bOn;
    }

    public void SetOn(bool bOn)
    {
        // Repeated calls with the same state are no-ops.
        if (this.bOn == bOn)
            return;

        this.bOn = bOn;
        if (bOn)
        {
            if (bLoading)
                return;

            if (!spawnTransform)
            {
                Debug.LogError("No spawn transform for " + itemName);
                return;
            }

            if (prefabReference.RuntimeKeyIsValid())
            {
                bLoading = true;
                // Parented to spawnTransform in local space, then the transform is reset so the
                // prefab sits exactly at the spawn point.
                Addressables.InstantiateAsync(prefabReference, spawnTransform, false, true).Completed += (x) =>
                {
                    bLoading = false;
                    if (x.Status == AsyncOperationStatus.Succeeded)
                    {
                        instance = x.Result;
                        instance.transform.localPosition = Vector3.zero;
                        instance.transform.localRotation = Quaternion.identity;
                        instance.transform.localScale = Vector3.one;
                        // Covers the item being turned off while the load was in flight: the fresh
                        // instance is released at once.
                        if (!this.bOn && instance)
                        {
                            Addressables.ReleaseInstance(instance);
                        }
                    }
                };
            }
        }
        else
        {
            if (instance)
                Addressables.ReleaseInstance(instance);
        }
    }
}

[System.Serializable]
internal class DeveloperObjectManagerMenu
{
    public string title;
    public DeveloperObjectManagerItem[] items;
}

[ExecuteAlways]
[ExecuteInEditMode]
internal class DeveloperObjectManager : MonoBehaviour
{
    [SerializeField] private DeveloperObjectManagerMenu[] menus;

    private void OnValidate()
    {
        // On validation, adds the dev build-inclusion component when no BaseInBuildIfDefine is
        // present.
        if (!GetComponent<BaseInBuildIfDefine>())
            gameObject.AddComponent<IncludeInBuildIfDefine_Dev>();

    }

    public DeveloperObjectManagerMenu[] GetMenus()
    {
        return menus;
    }
}
