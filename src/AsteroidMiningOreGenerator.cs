/*
 * On the server, gives each spawn point under this object at most one randomly chosen ore. For
 * each point it rolls one random value and collects every ore entry whose percentage chance that
 * roll meets. It retries up to ten rolls until at least one entry qualifies, then picks one
 * qualifier uniformly. A random prefab variant of that entry is spawned over the network, then
 * moved into the spawn point's scene and parented to it.
 */
using HawkNetworking;
using System.Collections.Generic;
using UnityEngine.AddressableAssets;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AsteroidMiningOreGenerator : HawkNetworkBehaviour
{
    [SerializeField]
    AsteroidMiningOreGen[] oreGens = null;

    List<Transform> oreLocations = new();

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (networkObject.IsServer()) //Server only
        {
            Generate();
        }
    }

    List<int> potentialSpawningCache = new List<int>();

    void Generate ()
    {
        if (oreGens == null)
            return;

        if (oreLocations.Count == 0) //Is everything added?
        {
            // GetComponentsInChildren returns this transform and all active descendants, not only
            // direct children.
            oreLocations.AddRange(GetComponentsInChildren<Transform>());
        }

        //Add only ore spawns that are our children.
        oreLocations.Remove(transform);

        foreach(Transform spawn in oreLocations)
        {
            potentialSpawningCache.Clear();

            const int MaxTries = 10;
            // The loop stops as soon as a roll yields a candidate; after ten empty rolls the spawn
            // point stays empty.
            for(int j = 0; potentialSpawningCache.Count == 0 && j < MaxTries; j++ )
            {
                float generatedChance = UnityEngine.Random.value;

                for(int i = 0; i < oreGens.Length; i++)
                {
                    // A chance of 30 gives neededChance 0.7, so a roll of 0.75 qualifies and a
                    // roll of 0.6 does not. A chance of 100 always qualifies, and 0 qualifies only
                    // on a roll of exactly 1.
                    float neededChance = 1f - (oreGens[i].chance / 100f);

                    if (generatedChance >= neededChance)
                    {
                        potentialSpawningCache.Add(i);
                    }
                }
            }

            if (potentialSpawningCache.Count > 0)
            {
                int index = potentialSpawningCache[UnityEngine.Random.Range(0, potentialSpawningCache.Count)];
                SpawnOre(index, spawn);
            }
        }
    }

    void SpawnOre (int oreIndex, Transform spawnTransform)
    {
        SpawnOre(oreGens[oreIndex], spawnTransform);
    }

    void SpawnOre (AsteroidMiningOreGen orePrefab, Transform spawnTransform)
    {
        System.Action<HawkNetworkBehaviour> onSpawned = (HawkNetworkBehaviour networkBehaviour) =>
        {
            if (networkBehaviour)
            {
                SceneManager.MoveGameObjectToScene(networkBehaviour.gameObject, spawnTransform.gameObject.scene);
                networkBehaviour.gameObject.transform.parent = spawnTransform;
            }
        };

        if (orePrefab.orePrefabReferences != null && orePrefab.orePrefabReferences.Length > 0)
        {
            // One of the entry's prefab references is picked uniformly; an entry with none spawns
            // nothing.
            int refIndex = UnityEngine.Random.Range(0, orePrefab.orePrefabReferences.Length);

            NetworkPrefab.SpawnNetworkPrefab(orePrefab.orePrefabReferences[refIndex], onSpawned, spawnTransform.position, spawnTransform.rotation, null, false, true, false, true);
        }
    }
}
