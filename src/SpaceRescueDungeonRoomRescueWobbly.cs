/*
 * Picks random spawn points for networked wobbly prefabs without repeating one. The first
 * SpawnWobbly copies the serialized points into a working list, and each spawn removes the point
 * it used. Once the list is empty, spawning returns null.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class SpaceRescueDungeonRoomRescueWobbly : MonoBehaviour
{
	[SerializeField]
	private Transform[] wobblySpawnPoints;

	private List<Transform> potentialWobblySpawnPoints;

	internal DynamicObject SpawnWobbly(DynamicObject wobblyDynamicPrefab)
	{
		if (wobblySpawnPoints == null)
		{
			return null;
		}
		if (potentialWobblySpawnPoints == null)
		{
			potentialWobblySpawnPoints = new List<Transform>(wobblySpawnPoints);
		}
		if (potentialWobblySpawnPoints.Count > 0)
		{
			int index = Random.Range(0, potentialWobblySpawnPoints.Count);
			Transform transform = potentialWobblySpawnPoints[index];
			potentialWobblySpawnPoints.RemoveSwapBack(index);
			return NetworkPrefab.SpawnNetworkPrefab(wobblyDynamicPrefab.gameObject, transform.position, transform.rotation) as DynamicObject;
		}
		return null;
	}

	internal bool CanSpawnWobblies()
	{
		// Before the first spawn the working list does not exist yet, so availability comes from
		// the serialized array.
		if (potentialWobblySpawnPoints == null && wobblySpawnPoints.Length != 0)
		{
			return true;
		}
		if (potentialWobblySpawnPoints != null && potentialWobblySpawnPoints.Count > 0)
		{
			return true;
		}
		return false;
	}
}
