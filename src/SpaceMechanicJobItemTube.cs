/*
 * Runs a server-side conveyor tube that spawns networked items at the first node and carries them
 * along a chain of nodes. Each item is welded by a FixedJoint to a kinematic holder body, which
 * the Running coroutine moves and spins every physics step. An item that reaches the last node is
 * destroyed. A grabbed item loses its holder, collides with the tube again and moves to
 * spawnedInstances. Spawns pick a queued item, subject to per-item cooldowns, or else random junk,
 * and ServerStopItemTube vanishes both groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// One entry per spawnable prefab, shared by reference; its Time.time stamps control how soon a
/// queued item may spawn again.
/// </summary>
internal class SpaceMechanicJobItemTubeSpawnable
{
	public AssetReference prefab;

	public float timeSinceSpawned;

	public float timeSinceGrabbed;
}
/// <summary>
/// Per-item tube state; because this is a struct, a copy read from the list must be written back to
/// keep changes such as nextNodeIndex.
/// </summary>
internal struct SpaceMechanicJobItemTubeSpawned
{
	public SpaceMechanicJobItemTubeSpawnable prefab;

	public DynamicObject instance;

	public Rigidbody rigidbodyKin;

	public int nextNodeIndex;

	public void Destroy()
	{
		DestroyPhysicsHolder();
		if (instance)
		{
			VanishComponent.VanishAndDestroy(instance.gameObject);
		}
	}

	internal void DestroyPhysicsHolder()
	{
		if (rigidbodyKin)
		{
			UnityEngine.Object.Destroy(rigidbodyKin.gameObject);
		}
	}
}

internal class SpaceMechanicJobItemTube : HawkNetworkBehaviour
{
	/// <summary>
	/// Seconds a queued item must wait after being grabbed before it can spawn again.
	/// </summary>
	private const float TimeTillNextSpawnAfterGrabbing = 20f;

	private static List<Collider> CacheColliders = new List<Collider>();

	[SerializeField]
	private int amountAllowedAtOnce = 2;

	[SerializeField]
	private float timeTillNextSpawnSeconds = 2f;

	[SerializeField]
	private float speed = 0.2f;

	[SerializeField]
	private Transform[] nodes;

	[SerializeField]
	private AssetReference[] junkPrefabs;

	[SerializeField]
	private Collider[] ignoreColliders;

	private Coroutine runningCoroutine;

	private List<HawkNetworkBehaviour> spawnedInstances = new List<HawkNetworkBehaviour>();

	private List<SpaceMechanicJobItemTubeSpawnable> itemQueue = new List<SpaceMechanicJobItemTubeSpawnable>();

	private List<SpaceMechanicJobItemTubeSpawnable> itemQueueJunk = new List<SpaceMechanicJobItemTubeSpawnable>();

	private List<SpaceMechanicJobItemTubeSpawned> instances = new List<SpaceMechanicJobItemTubeSpawned>();

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		if (junkPrefabs == null)
		{
			return;
		}
		foreach (AssetReference assetReference in junkPrefabs)
		{
			// Only references with a valid runtime key become junk entries.
			if (assetReference != null && assetReference.RuntimeKeyIsValid())
			{
				SpaceMechanicJobItemTubeSpawnable spawnable = new SpaceMechanicJobItemTubeSpawnable
				{
					prefab = assetReference
				};
				itemQueueJunk.Add(spawnable);
			}
		}
	}

	public void ServerStartItemTube()
	{
		if (!(networkObject == null) && networkObject.IsServer() && base.gameObject.activeInHierarchy)
		{
			if (runningCoroutine != null)
			{
				StopCoroutine(runningCoroutine);
			}
			runningCoroutine = StartCoroutine(Running());
		}
	}

	public void ServerStopItemTube()
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		if (runningCoroutine != null)
		{
			StopCoroutine(runningCoroutine);
		}
		foreach (HawkNetworkBehaviour spawnedInstance in spawnedInstances)
		{
			if (spawnedInstance)
			{
				VanishComponent.VanishAndDestroy(spawnedInstance.gameObject);
			}
		}
		foreach (SpaceMechanicJobItemTubeSpawned instance in instances)
		{
			instance.Destroy();
		}
		spawnedInstances.Clear();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		foreach (SpaceMechanicJobItemTubeSpawned instance in instances)
		{
			instance.Destroy();
		}
	}

	private IEnumerator Running()
	{
		// Starts the spawn clock when the coroutine starts, so the first spawn waits a full
		// timeTillNextSpawnSeconds.
		float timeSinceSpawn = Time.time;
		WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
		while (true)
		{
			yield return waitForFixedUpdate;
			MoveInstances();
			// instances grows only when a spawn callback adds to it, so the cap counts items
			// already riding the tube.
			if (instances.Count < amountAllowedAtOnce && Time.time - timeSinceSpawn >= timeTillNextSpawnSeconds)
			{
				timeSinceSpawn = Time.time;
				SpawnInstance();
			}
		}
	}

	private void SetIgnoreColliders(HawkNetworkBehaviour networkBehaviour, bool bIgnore)
	{
		if (!networkBehaviour)
		{
			return;
		}
		// Reuses one static list to collect child colliders, pairing each with every
		// ignoreColliders entry.
		CacheColliders.Clear();
		networkBehaviour.GetComponentsInChildren(CacheColliders);
		foreach (Collider cacheCollider in CacheColliders)
		{
			if (cacheCollider)
			{
				foreach (Collider collider in ignoreColliders)
				{
					if (collider)
					{
						Physics.IgnoreCollision(collider, cacheCollider, bIgnore);
					}
				}
			}
		}
	}

	private void MoveInstances()
	{
		// A fixed spin per step of 5, 4 and 3 degrees about the up, right and forward axes.
		Quaternion spin = Quaternion.AngleAxis(5f, Vector3.up);
		spin *= Quaternion.AngleAxis(4f, Vector3.right);
		spin *= Quaternion.AngleAxis(3f, Vector3.forward);
		// Iterates backwards so RemoveAt does not skip the next entry.
		for (int i = instances.Count - 1; i >= 0; i--)
		{
			SpaceMechanicJobItemTubeSpawned value = instances[i];
			if (!value.rigidbodyKin)
			{
				instances.RemoveAt(i);
				continue;
			}
			// A grabbed item leaves tube control: its holder is destroyed so the joint stops
			// pulling, the grab time is stamped for the 20 second cooldown, and tube collisions
			// are restored.
			if (value.instance.HasGrabbers())
			{
				spawnedInstances.Add(instances[i].instance);
				instances[i].DestroyPhysicsHolder();
				instances[i].prefab.timeSinceGrabbed = Time.time;
				SetIgnoreColliders(instances[i].instance, bIgnore: false);
				instances.RemoveAt(i);
				continue;
			}
			int nodeIndex = value.nextNodeIndex;
			// Past the last node, for example nextNodeIndex 3 with three nodes, the item and its
			// holder are destroyed.
			if (nodes.Length <= nodeIndex)
			{
				instances.RemoveAt(i);
				value.Destroy();
				continue;
			}
			Vector3 position = value.rigidbodyKin.position;
			Vector3 toNode = nodes[nodeIndex].position - position;
			// Moves a fixed speed in units per physics step, 0.2 by default, whatever the
			// distance.
			position += toNode.normalized * speed;
			value.rigidbodyKin.MovePosition(position);
			value.rigidbodyKin.MoveRotation(value.rigidbodyKin.rotation * spin);
			// A node counts as reached within about 0.22 units, the square root of 0.05.
			if (toNode.sqrMagnitude <= 0.05f)
			{
				value.nextNodeIndex = ++nodeIndex;
			}
			instances[i] = value;
		}
	}

	private void SpawnInstance()
	{
		if (junkPrefabs.Length != 0)
		{
			SpaceMechanicJobItemTubeSpawnable spaceMechanicJobItemTubeSpawnable = null;
			// About 65% of spawns try the queued items; otherwise, or when no queued item
			// qualifies, a random junk entry is used.
			if (UnityEngine.Random.value > 0.35f && itemQueue.Count > 0)
			{
				int start = UnityEngine.Random.Range(0, itemQueue.Count);
				int offset = 0;
				// Scans each queued item once, wrapping from a random start; with 3 items and
				// start 2 it checks 2, 0, 1 and stops at the first grabbed at least 20 and spawned
				// at least 5 seconds ago.
				do
				{
					SpaceMechanicJobItemTubeSpawnable candidate = itemQueue[(start + offset) % itemQueue.Count];
					if (candidate != null && Time.time - candidate.timeSinceGrabbed >= TimeTillNextSpawnAfterGrabbing && Time.time - candidate.timeSinceSpawned >= 5f)
					{
						candidate.timeSinceSpawned = Time.time;
						spaceMechanicJobItemTubeSpawnable = candidate;
					}
					offset++;
				}
				while (spaceMechanicJobItemTubeSpawnable == null && offset < itemQueue.Count);
			}
			if (spaceMechanicJobItemTubeSpawnable == null && itemQueueJunk.Count > 0)
			{
				int index = UnityEngine.Random.Range(0, itemQueueJunk.Count);
				spaceMechanicJobItemTubeSpawnable = itemQueueJunk[index];
			}
			if (spaceMechanicJobItemTubeSpawnable != null && nodes.Length != 0)
			{
				NetworkPrefab.SpawnNetworkPrefab(spaceMechanicJobItemTubeSpawnable.prefab, delegate(HawkNetworkBehaviour x)
				{
					if (x)
					{
						// Turns off collisions with the tube's colliders so the item can travel
						// inside it.
						SetIgnoreColliders(x, bIgnore: true);
						DynamicObject instance = x as DynamicObject;
						SpaceMechanicJobItemTubeSpawned spawned = new SpaceMechanicJobItemTubeSpawned
						{
							nextNodeIndex = 1,
							prefab = spaceMechanicJobItemTubeSpawnable
						};
						// The kinematic holder gets a random rotation and is welded to the item's
						// rigidbody, so moving the holder drags the item along.
						GameObject gameObject = new GameObject("PhyscisMover_" + instance.name);
						spawned.rigidbodyKin = gameObject.gameObject.AddComponent<Rigidbody>();
						spawned.rigidbodyKin.transform.position = (spawned.rigidbodyKin.position = x.transform.position);
						spawned.rigidbodyKin.transform.rotation = (spawned.rigidbodyKin.rotation = UnityEngine.Random.rotation);
						spawned.rigidbodyKin.isKinematic = true;
						spawned.rigidbodyKin.gameObject.AddComponent<FixedJoint>().connectedBody = instance.GetRigidbody();
						spawned.instance = instance;
						// If either body is missing, the spawned network object is destroyed
						// instead of tracked.
						if (!spawned.rigidbodyKin || !instance)
						{
							x.networkObject.Destroy();
						}
						else
						{
							instances.Add(spawned);
						}
					}
				}, nodes[0].position, nodes[0].rotation);
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		if (nodes != null && nodes.Length > 1)
		{
			for (int i = 0; i < nodes.Length - 1; i++)
			{
				Gizmos.DrawSphere(nodes[i].position, 0.2f);
				Gizmos.DrawLine(nodes[i].position, nodes[i + 1].position);
			}
			Gizmos.DrawSphere(nodes[nodes.Length - 1].position, 0.2f);
		}
	}

	public void AddToItemQueue(AssetReference prefab)
	{
		SpaceMechanicJobItemTubeSpawnable spawnable = new SpaceMechanicJobItemTubeSpawnable
		{
			prefab = prefab
		};
		itemQueue.Add(spawnable);
	}

	public void RemoveFromItemQueue(AssetReference prefab)
	{
		// Removes only the first matching entry; AddToItemQueue allows duplicates, so each add
		// needs its own remove.
		for (int i = 0; i < itemQueue.Count; i++)
		{
			if (itemQueue[i].prefab == prefab)
			{
				itemQueue.RemoveAt(i);
				break;
			}
		}
	}
}
