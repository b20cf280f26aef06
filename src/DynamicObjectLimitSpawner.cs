using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Spawns props on the server and keeps no more than a set number of them alive: spawning one past
/// the limit vanishes the oldest.
/// </summary>
public class DynamicObjectLimitSpawner : MonoBehaviour
{
    [SerializeField]
    private int limit = 5;

    private readonly List<DynamicObject> spawned = new List<DynamicObject>();

    /// <summary>
    /// The callback gets the new prop, or null when the spawn failed or the prefab is not a
    /// DynamicObject.
    /// </summary>
    public void ServerSpawn(AssetReference prefab, Action<DynamicObject> callback, Vector3 position, Quaternion rotation, Transform parent = null, bool bSpawnNetworked = true, bool bMapOnly = false, bool bForceSpawn = false, bool bRequireNetworkContext = true)
    {
        NetworkPrefab.SpawnNetworkPrefab(prefab, networkBehaviour =>
        {
            DynamicObject dynamicObject = networkBehaviour as DynamicObject;
            if (dynamicObject)
            {
                spawned.RemoveAll(item => !item);
                spawned.Add(dynamicObject);
                while (spawned.Count > Mathf.Max(limit, 1))
                {
                    VanishComponent.VanishAndDestroy(spawned[0].gameObject);
                    spawned.RemoveAt(0);
                }
            }

            callback?.Invoke(dynamicObject);
        }, position, rotation, parent, bSpawnNetworked, bMapOnly, bForceSpawn, bRequireNetworkContext);
    }
}
