/*
 * When a split asteroid explodes on the server, each split entry spawns a networked asteroid
 * prefab at its own transform, aimed at the parent's target. The parent's sync struct is passed by
 * value, so each child gets its own copy with a new position and a unit velocity toward the
 * target.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
internal class AsteroidDefenceAsteroidSplitData
{
	[SerializeField]
	private AssetReference prefab;
	[SerializeField]
	private Transform spawnTransform;

	public void Spawn(AsteroidDefenceAsteroidSync sync, Vector3 attackPoint, Action<AsteroidDefenceAsteroid> onSpawnedAsteroid)
	{
		// Entries without a spawn transform spawn nothing.
		if (spawnTransform)
		{
			NetworkPrefab.SpawnNetworkPrefab(prefab, delegate(HawkNetworkBehaviour x)
			{
				AsteroidDefenceAsteroid y = x as AsteroidDefenceAsteroid;
				// A spawned object that isn't an asteroid is left unset, and the callback isn't
				// called.
				if (y)
				{
					sync.position = spawnTransform.position;
					// Example: spawn at (0,0,0) and attack point (10,0,0) give velocity (1,0,0).
					sync.velocity = (attackPoint - spawnTransform.position).normalized;
					y.ServerSetData(attackPoint, sync, true);
					onSpawnedAsteroid?.Invoke(y);
				}
			}, spawnTransform.position, spawnTransform.rotation, null, true, true, false, true);
		}
	}
}

public class AsteroidDefenceAsteroidSplit : AsteroidDefenceAsteroid
{
	public Action<AsteroidDefenceAsteroid> onSpawnedAsteroid;
	[SerializeField]
	private AsteroidDefenceAsteroidSplitData[] splitDatas;

	protected override void OnExploded()
	{
		base.OnExploded();
		if (networkObject.IsServer())
		{
			if (splitDatas != null)
			{
				foreach (AsteroidDefenceAsteroidSplitData x in splitDatas)
				{
					x.Spawn(syncData, serverTarget, onSpawnedAsteroid);
				}
			}
		}
	}
}
