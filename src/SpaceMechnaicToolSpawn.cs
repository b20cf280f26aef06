/*
 * Spawns one network prefab at a set transform and vanishes it again on Destroy, with a flag so
 * repeated Spawn calls do not start another spawn.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
internal class SpaceMechnaicToolSpawn
{
	[SerializeField]
	private AssetReference prefab;

	[SerializeField]
	private Transform spawnTransform;

	private HawkNetworkBehaviour instance;

	/// <summary>
	/// Set before the spawn callback runs, so repeated Spawn calls do not spawn twice.
	/// </summary>
	private bool bSpawn;

	public void Spawn()
	{
		if (!bSpawn && !instance)
		{
			bSpawn = true;
			NetworkPrefab.SpawnNetworkPrefab(prefab, delegate(HawkNetworkBehaviour x)
			{
				if (x)
				{
					// Destroy clears the flag, so a spawn that completes after Destroy is
					// destroyed rather than stored.
					if (bSpawn)
					{
						instance = x;
					}
					else
					{
						x.networkObject.Destroy();
					}
				}
			}, spawnTransform.position, spawnTransform.rotation);
		}
	}

	public void Destroy()
	{
		// Acts only after Spawn; a second Destroy call does nothing.
		if (bSpawn)
		{
			bSpawn = false;
			if (instance)
			{
				VanishComponent.VanishAndDestroy(instance.gameObject);
			}
		}
	}
}
