/*
 * Spawns networked fires at random points in a room, never using the same point twice.
 */
using System;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

class SpaceRescueDungeonRoomFire : MonoBehaviour
{
    [SerializeField] Transform[] fireSpawnPoints;
    /// <summary>
    /// Copied from fireSpawnPoints on the first spawn; each spawn removes the chosen point, so the
    /// list holds only points still free.
    /// </summary>
    List<Transform> potentialFireSpawnPoints;

    internal BurningFlame SpawnFire(BurningFlame burningFlamePrefab)
	{
        if (fireSpawnPoints == null)
        {
            return null; 
        }

        if (potentialFireSpawnPoints == null)
        {
            potentialFireSpawnPoints = new List<Transform>(fireSpawnPoints);
        }

        if (potentialFireSpawnPoints.Count > 0)
        {
			var randomIndex = UnityEngine.Random.Range(0, potentialFireSpawnPoints.Count);
			var fireSpawnPoint = potentialFireSpawnPoints[randomIndex];

			// Removing the chosen point keeps it from being picked again; the order of the rest
			// does not matter because picks are random.
			potentialFireSpawnPoints.RemoveSwapBack(randomIndex);
            
            // Spawns through the network manager at the point's position and rotation, then casts
            // the result to BurningFlame.
            return HawkNetworkManager.DefaultInstance.InstantiateNetworkPrefab(burningFlamePrefab.gameObject, fireSpawnPoint.position, fireSpawnPoint.rotation) as BurningFlame;
        }

        return null;
	}

    /// <summary>
    /// Reports whether points were set and any unused ones remain.
    /// </summary>
    internal bool CanSpawnFires()
    {
        if (fireSpawnPoints == null || fireSpawnPoints.Length == 0)
		{
            return false;
        }

        return potentialFireSpawnPoints == null || potentialFireSpawnPoints.Count > 0;
    }
}
