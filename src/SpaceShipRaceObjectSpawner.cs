/*
 * Server-only helper that spawns one networked instance of an addressable prefab at each spawn
 * point and later destroys them. Spawn and Destroy each run at most once. Instances are delivered
 * through a callback that may run after Destroy; such late instances are destroyed on arrival
 * instead of being tracked.
 */
using System;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

[Serializable]
class SpaceShipRaceObjectSpawner
{
    [SerializeField] AssetReference prefab;
    [SerializeField] Transform[] spawnPoints;
    
    bool bSpawned;
    bool bDestoryed;

    List<HawkNetworkBehaviour> spawnedInstances = new List<HawkNetworkBehaviour>();
	public void Spawn()
	{
		if (!HawkNetworkManager.DefaultInstance.IsServer())
			return;

        if (bSpawned)
			return;
		
		bSpawned = true;
		
		if (prefab != null && prefab.RuntimeKeyIsValid() && spawnPoints != null)
		{
			foreach (Transform spawnPoint in spawnPoints)
			{
				if (spawnPoint)
				{
					// Whether the callback runs before or after Destroy, bDestoryed decides
					// whether the instance is kept or destroyed.
					NetworkPrefab.SpawnNetworkPrefab(prefab, x =>
					{
						if (x)
                        {
                            if (bDestoryed)
							{
                                x.networkObject.Destroy();
                            }
							else
							{
								spawnedInstances.Add(x);
							}
                        }
					}, spawnPoint.position, spawnPoint.rotation);
				}
			}
		}
	}

	public void Destroy()
	{
		// Nothing to do if Spawn never got past its guards, for example on a client.
		if (!bSpawned)
			return;
		
		if (bDestoryed)
            return;
        
        bDestoryed = true;
        
        foreach (HawkNetworkBehaviour spawnedInstance in spawnedInstances)
		{
			if (spawnedInstance && spawnedInstance.networkObject != null)
			{
                spawnedInstance.networkObject.Destroy();
            }
		}
        
        // Clearing the list leaves later calls nothing to destroy; any late arrivals are handled
        // by the spawn callback.
        spawnedInstances.Clear();
	}
}
