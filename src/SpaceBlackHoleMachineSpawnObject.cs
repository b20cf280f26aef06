/*
 * Spawns networked prefabs at set transforms when asked by key, on the server only. The component
 * forwards the key to every entry. Each entry whose key matches, and which has a spawn transform
 * and a valid prefab key, spawns its own prefab, so several entries that share a key all spawn.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
public struct SpaceBlackHoleMachineSpawnObjectData
{
    [SerializeField]
    private string key;

    [SerializeField]
    private AssetReference prefab;

    [SerializeField]
    private Transform spawnTransform;

    public void ServerSpawn(string key)
    {
        if (this.key == key && HawkNetworkManager.DefaultInstance.IsServer() && spawnTransform && prefab != null && prefab.RuntimeKeyIsValid())
        {
            NetworkPrefab.SpawnNetworkPrefab(prefab, null, spawnTransform.position, spawnTransform.rotation);
        }
    }
}

public class SpaceBlackHoleMachineSpawnObject : MonoBehaviour
{
    [SerializeField]
    private SpaceBlackHoleMachineSpawnObjectData[] spawnObjectDatas;

    public void ServerSpawn(string key)
    {
        for (int i = 0; i < spawnObjectDatas.Length; i++)
        {
            spawnObjectDatas[i].ServerSpawn(key);
        }
    }
}
