/*
 * Stuns a player ship with a hull overlay and a looping sound, for a length of time the server
 * sets. The server calls ServerStun, which drops calls that come too fast, tells server listeners
 * the force, and sends only the duration in an RPC to all receivers. Each receiver's ClientStun
 * records the duration and a start time, then starts one StunSimulation if none is running. That
 * coroutine raises onStunned, adds the sound and the overlay copies, and waits until the time is
 * up. It then removes them, clears its state and raises onUnstunned. A stun that arrives while one
 * is running only updates the start time and the duration, so the same coroutine runs longer.
 */
using FMODUnity;
using FMOD.Studio;
using HawkNetworking;
using System;
using System.Collections;
using UnityEngine;

internal class PlayerSpaceShipStun : HawkNetworkSubBehaviour
{
	//
	//	Networking
	//
	///////////////////////////////////////////////////////////////////////////
	byte RPC_CLIENT_STUN;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		// Only the server may invoke this RPC, and ServerStun sends with the id stored here, so
		// registration has to happen first.
		RPC_CLIENT_STUN = networkObject.RegisterRPC(ClientStun, RPCValidateMask.Server);
	}


	//
	//	Components and References
	//
	///////////////////////////////////////////////////////////////////////////
	[SerializeField]
	private MeshRenderer[] hullRenderers = null;
	[SerializeField]
	private Material stunMaterial = null;
	[SerializeField]
	[EventRefAttribute]
	string stunSoundLoop = "event:/Objects_Space/Objects_Space_ShipDisabled";


	//
	//	Stun Variables
	//
	///////////////////////////////////////////////////////////////////////////
	bool bIsStunned = false;
	GameObject[] hullStunGameObjects = null;
	/// <summary>
	/// Holds the Time.time at which the last ClientStun arrived, not an elapsed time;
	/// StunSimulation measures its wait from it.
	/// </summary>
	float timeSinceStunned = 0;
	/// <summary>
	/// Non-null while a StunSimulation is running; ClientStun checks it so that a second coroutine
	/// is never started.
	/// </summary>
	Coroutine stunSimulationCoroutine = null;
	EventInstance stunSoundInstance;


	//
	//	Delegates
	//
	///////////////////////////////////////////////////////////////////////////
	public event Action<PlayerSpaceShipStun, Vector3> onServerStunned;
	public event Action<PlayerSpaceShipStun> onStunned;
	public event Action<PlayerSpaceShipStun> onUnstunned;


	//
	//	Defaults and Lifetime
	//
	///////////////////////////////////////////////////////////////////////////
	private void OnDisable()
	{
		// Clearing the handle lets the next ClientStun start a new StunSimulation instead of
		// treating the old one as still running.
		stunSimulationCoroutine = null;

		if (stunSoundInstance.isValid())
		{
			// IMMEDIATE cuts the loop with no fade, unlike the ALLOWFADEOUT used when a stun ends
			// normally.
			stunSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			stunSoundInstance.release();
		}
	}

	//
	//	Stun Simulation
	//
	///////////////////////////////////////////////////////////////////////////
	float timeSinceLastStun = 0;
	float stunSeconds = 0;
	public void ServerStun(Vector3 force, float stunSeconds)
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}

		// Throttle: if one accepted call comes at 5.00 s, a call at 5.05 s is dropped and a call
		// at 5.11 s goes through.
		if (Time.time - timeSinceLastStun < 0.1f)
		{
			return;
		}

		timeSinceLastStun = Time.time;
		this.stunSeconds = stunSeconds;

		if (onServerStunned != null)
		{
			// The force vector reaches only these server-side listeners, because the RPC below
			// carries just the duration.
			onServerStunned(this, force);
		}

		networkObject.SendRPC(RPC_CLIENT_STUN, RPCRecievers.All, stunSeconds);
	}

	IEnumerator StunSimulation()
	{
		bIsStunned = true;
		if (onStunned != null)
		{
			onStunned(this);
		}

		// A sound that is still valid is reused, so overlapping stuns never stack loops.
		if (!stunSoundInstance.isValid())
		{
			// create the sound
			stunSoundInstance = RuntimeManager.CreateInstance(stunSoundLoop);
			RuntimeManager.AttachInstanceToGameObject(stunSoundInstance, transform);
			stunSoundInstance.start();
		}

		// The array is created once, matching hullRenderers by index, and kept; its slots are set
		// back to null when each stun ends.
		if (hullStunGameObjects == null)
		{
			hullStunGameObjects = new GameObject[hullRenderers.Length];
		}

		for (int i = 0; i < hullRenderers.Length; ++i)
		{
			MeshRenderer hullRend = hullRenderers[i];
			if (hullRend)
			{
				MeshFilter meshFilter = hullRend.GetComponent<MeshFilter>();
				// Renderers without a MeshFilter get no overlay, and a slot that already holds a
				// copy is not built again.
				if (meshFilter && !hullStunGameObjects[i])
				{
					// We need to copy the hull in the stun state
					GameObject stunHull = new GameObject("Stun Version " + hullRend.gameObject.name);
					// Parenting with an identity local transform makes the copy sit exactly on its
					// hull and move with it.
					stunHull.transform.parent = hullRend.transform;
					stunHull.transform.localPosition = Vector3.zero;
					stunHull.transform.localRotation = Quaternion.identity;
					stunHull.transform.localScale = Vector3.one;

					stunHull.AddComponent<MeshFilter>().sharedMesh = meshFilter.sharedMesh;
					MeshRenderer rend = stunHull.AddComponent<MeshRenderer>();
					// Every material slot is filled with stunMaterial, so every submesh of the
					// copy shows the stun look.
					Material[] materials = new Material[hullRend.materials.Length];
					for (int j = 0; j < materials.Length; ++j)
					{
						materials[j] = stunMaterial;
					}
					rend.sharedMaterials = materials;

					hullStunGameObjects[i] = stunHull;
				}
			}
		}

		// Both values are read again each frame, so a new ClientStun extends the wait. A 5 s stun
		// at 10 s ends after 15 s, but another 5 s stun at 12 s moves the end past 17 s.
		while (Time.time - timeSinceStunned <= stunSeconds)
		{
			yield return null;
		}

		for (int i = 0; i < hullStunGameObjects.Length; ++i)
		{
			if (hullStunGameObjects[i])
			{
				Destroy(hullStunGameObjects[i]);
				hullStunGameObjects[i] = null;
			}
		}

		// The flag and handle are cleared before onUnstunned fires, so a stun raised from that
		// callback starts a fresh coroutine.
		bIsStunned = false;
		stunSimulationCoroutine = null;

		if (stunSoundInstance.isValid())
		{
			// stop and release the sound
			stunSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			stunSoundInstance.release();
			// Clearing the handle makes isValid false, so the next stun creates a new sound
			// instance.
			stunSoundInstance.clearHandle();
		}

		if (onUnstunned != null)
		{
			onUnstunned(this);
		}
	}


	//
	//	RPC Receivers
	//
	///////////////////////////////////////////////////////////////////////////
	void ClientStun(HawkNetReader reader, HawkRPCInfo info)
	{
		// Reads the one float that ServerStun wrote and overwrites the local duration that the
		// running wait loop checks.
		stunSeconds = reader.ReadSingle();

		timeSinceStunned = Time.time;

		if (stunSimulationCoroutine == null)
		{
			stunSimulationCoroutine = StartCoroutine(StunSimulation());
		}
	}


	//
	//	Ship Methods and Queries
	//
	///////////////////////////////////////////////////////////////////////////
	public Vector3 GetCenterOfShip()
	{
		// The bounds start from the first renderer rather than a default Bounds, which would pull
		// in the world origin. An empty array gives Vector3.zero.
		if (hullRenderers.Length > 0)
		{
			Bounds bounds = hullRenderers[0].bounds;
			for (int i = 1; i < hullRenderers.Length; ++i)
			{
				bounds.Encapsulate(hullRenderers[i].bounds);
			}
			return bounds.center;
		}
		return Vector3.zero;
	}

	internal bool IsStunned()
	{
		// True from the start of StunSimulation until its overlays and sound have been removed.
		return bIsStunned;
	}
}
