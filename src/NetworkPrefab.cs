using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Spawns network prefabs. A prefab given by Addressables key is instantiated through Addressables
/// (a frame later) and started on the network; the callback then gets its main behaviour, or null
/// when the key is unknown. Only the server spawns.
/// </summary>
public static class NetworkPrefab
{
    /// <summary>
    /// With no pose the prefab's own is kept; a pose given without a rotation faces the world's
    /// forward. The flags say how the game shares the spawn with other peers (sent over the
    /// network, or made by each peer as part of the map); on this one machine, always the server,
    /// every spawn starts on the network the same way.
    /// </summary>
    public static void SpawnNetworkPrefab(AssetReference prefab, Action<HawkNetworkBehaviour> callback, Vector3? position = null, Quaternion? rotation = null, Transform parent = null, bool bSpawnNetworked = true, bool bMapOnly = false, bool bForceSpawn = false, bool bRequireNetworkContext = true)
    {
        if (prefab == null || !prefab.RuntimeKeyIsValid())
        {
            Debug.LogError("NetworkPrefab: no prefab to spawn.");
            callback?.Invoke(null);
            return;
        }

        Spawn(prefab.RuntimeKey, prefab.AssetGUID, callback, position, rotation, parent);
    }

    public static void SpawnNetworkPrefab(string key, Action<HawkNetworkBehaviour> callback, Vector3? position = null, Quaternion? rotation = null, Transform parent = null, bool bSpawnNetworked = true, bool bMapOnly = false, bool bForceSpawn = false, bool bRequireNetworkContext = true)
    {
        Spawn(key, key, callback, position, rotation, parent);
    }

    /// <summary>
    /// Instantiates a prefab held by reference and starts it on the network at once.
    /// </summary>
    public static HawkNetworkBehaviour SpawnNetworkPrefab(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (!prefab || !HawkNetworkManager.DefaultInstance.IsServer())
        {
            return null;
        }

        return HawkNetworkManager.DefaultInstance.InstantiateNetworkPrefab(prefab, position, rotation);
    }

    /// <summary>
    /// Spawns a new copy of the prefab the object was spawned from, at the pose.
    /// </summary>
    public static void DuplicateNetworkPrefab(HawkNetworkBehaviour networkBehaviour, Action<HawkNetworkBehaviour> callback, Vector3 position, Quaternion rotation)
    {
        AssetReference prefab = networkBehaviour ? HawkNetworkManager.DefaultInstance.GetNetworkPrefab(networkBehaviour.GetAssetId()) as AssetReference : null;
        if (prefab == null)
        {
            Debug.LogError("NetworkPrefab: " + (networkBehaviour ? networkBehaviour.name : "null") + " was not spawned from a network prefab and cannot be duplicated.");
            callback?.Invoke(null);
            return;
        }

        SpawnNetworkPrefab(prefab, callback, position, rotation);
    }

    private static void Spawn(object key, string assetId, Action<HawkNetworkBehaviour> callback, Vector3? position, Quaternion? rotation, Transform parent)
    {
        if (!HawkNetworkManager.DefaultInstance.IsServer())
        {
            callback?.Invoke(null);
            return;
        }

        AsyncOperationHandle<GameObject> handle = position.HasValue || rotation.HasValue
            ? Addressables.InstantiateAsync(key, position ?? Vector3.zero, rotation ?? Quaternion.identity, parent)
            : Addressables.InstantiateAsync(key, parent);

        handle.Completed += done =>
        {
            GameObject instance = done.Status == AsyncOperationStatus.Succeeded ? done.Result : null;
            if (!instance)
            {
                callback?.Invoke(null);
                return;
            }

            HawkNetworkManager.DefaultInstance.NetworkSpawn(instance, assetId);
            callback?.Invoke(instance.GetComponent<HawkNetworkBehaviour>());
        };
    }
}
