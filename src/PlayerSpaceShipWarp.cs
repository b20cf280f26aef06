/*
 * Puts a player ship into a warp that lasts until it has moved a given straight-line distance. On
 * the server, ServerWarp checks the request, records where the warp starts and how far it goes,
 * and if not already warping sends a warping=true RPC and starts WarpUpdate. WarpUpdate ends the
 * warp at the distance. ServerStopWarp, also called when the landing gear goes down, sends
 * warping=false and stops the coroutine. bIsWarping changes only in the RPC handler, which raises
 * the events and plays or ends the particles and sound on each receiver.
 */
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using System.Collections;
using UnityEngine;

public class PlayerSpaceShipWarp : HawkNetworkSubBehaviour
{
	//
	//	Networking
	//
	///////////////////////////////////////////////////////////////////////////
	byte RPC_CLIENT_SET_WARPING;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		// Only the server may send this RPC; both start and stop go through it as a boolean.
		RPC_CLIENT_SET_WARPING = networkObject.RegisterRPC(ClientSetWarping, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		// movement is first set here, and ServerWarp reads it, so NetworkStart has to run before
		// any warp request.
		movement = GetComponent<PlayerSpaceShipMovement>();
		movement.onGearsDownChanged += OnGearsDownChanged;
	}

	void OnGearsDownChanged(PlayerSpaceShipMovement movement, bool bGearsDown)
	{
		if (bGearsDown)
		{
			// Lowering the gear ends a warp; ServerWarp likewise refuses to start one with the
			// gear down.
			ServerStopWarp();
		}
	}


	//
	//	Delegates
	//
	///////////////////////////////////////////////////////////////////////////
	public delegate void PlayerSpaceShipWarpCallback(PlayerSpaceShipWarp warp);
	public event PlayerSpaceShipWarpCallback onStartedWarp;
	public event PlayerSpaceShipWarpCallback onFinishedWarp;


	//
	//	Vehicle Coroutines
	//
	///////////////////////////////////////////////////////////////////////////
	IEnumerator WarpUpdate()
	{
		// Measures straight-line distance from the start point, not the path flown. With a
		// distance of 100, the warp ends once the ship is 100 units from where it started.
		while (Vector3.Distance(positionSinceWarpStarted, transform.position) < finishWarpDistance)
		{
			yield return null;
		}

		// ServerStopWarp would return early anyway when not warping; this only skips the call.
		if (bIsWarping)
		{
			ServerStopWarp();
		}

		serverWarpCoroutine = null;
	}


	//
	//	Vehicle Methods
	//
	///////////////////////////////////////////////////////////////////////////
	public bool ServerWarp(float distance, bool bForced = false)
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return false;
		}

		// A forced warp skips all three checks but still stamps timeSinceLastWarp, so it counts
		// for the next throttle.
		if (!bForced)
		{
			// If the last warp was at 8.0 s, a call at 8.2 s is refused and one at 8.3 s is
			// allowed.
			if (Time.time - timeSinceLastWarp < 0.3f)
			{
				return false;
			}

			if (movement.GetVehicleUpdateInfo().bGearsDown)
			{
				return false;
			}

			if (!movement.GetVehicleUpdateInfo().bAccelerating)
			{
				return false;
			}
		}
		timeSinceLastWarp = Time.time;

		// A repeat call during a warp resets the start point and distance, extending the warp with
		// no new RPC or coroutine.
		finishWarpDistance = distance;
		positionSinceWarpStarted = transform.position;
		if (!bIsWarping)
		{
			networkObject.SendRPC(RPC_CLIENT_SET_WARPING, true, RPCRecievers.All, true);
			serverWarpCoroutine = StartCoroutine(WarpUpdate());
		}
		return true;
	}

	public void ServerStopWarp()
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}

		if (!bIsWarping)
		{
			return;
		}

		// bIsWarping is not cleared here; it flips when this RPC is handled.
		networkObject.SendRPC(RPC_CLIENT_SET_WARPING, true, RPCRecievers.All, false);

		if (serverWarpCoroutine != null)
		{
			StopCoroutine(serverWarpCoroutine);
			serverWarpCoroutine = null;
		}
	}

	private void OnStartedWarping()
	{
		if (onStartedWarp != null)
		{
			onStartedWarp(this);
		}

		if (warpEffectFX)
		{
			warpEffectFX.Play();
		}

		// The sound is created once per warp and skipped when no event path is set.
		if (!warpSoundInstance.isValid() && !string.IsNullOrEmpty(warpSound))
		{
			// create the sound
			warpSoundInstance = RuntimeManager.CreateInstance(warpSound);
			RuntimeManager.AttachInstanceToGameObject(warpSoundInstance, transform);
			warpSoundInstance.start();
		}
	}

	private void OnFinishedWarping()
	{
		if (onFinishedWarp != null)
		{
			onFinishedWarp(this);
		}

		if (warpEffectFX)
		{
			warpEffectFX.Stop();
		}

		if (warpSoundInstance.isValid())
		{
			// triggerCue lets the event play past its cue instead of being cut, and release frees
			// the event once playback ends. clearHandle makes isValid false so the next warp
			// creates a new instance.
			warpSoundInstance.triggerCue();
			warpSoundInstance.release();
			warpSoundInstance.clearHandle();
		}
	}

	private void OnDisable()
	{
		if (warpSoundInstance.isValid())
		{
			warpSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			warpSoundInstance.release();
			warpSoundInstance.clearHandle();
		}
	}

	//
	//	RPC Receivers
	//
	///////////////////////////////////////////////////////////////////////////
	void ClientSetWarping(HawkNetReader reader, HawkRPCInfo info)
	{
		bool bWarping = reader.ReadBoolean();

		// Repeated identical values are ignored, so the start and finish events fire only on a
		// real change.
		if (bIsWarping != bWarping)
		{
			bIsWarping = bWarping;
			timeSinceWarpChanged = Time.time;

			if (bIsWarping)
			{
				// Receivers also stamp the warp time, so the 0.3 s throttle in ServerWarp counts
				// from when the change arrived.
				timeSinceLastWarp = Time.time;
				OnStartedWarping();
				return;
			}
			OnFinishedWarping();
		}
	}


	public const float MaxTopSpeedWarp = 25.0f;

	//
	//	Components
	//
	///////////////////////////////////////////////////////////////////////////
	[SerializeField]
	BaseParticle warpEffectFX = null;
	[SerializeField]
	[EventRefAttribute]
	string warpSound = "event:/Objects_Space/Objects_Space_SpeedGate_Active";


	//
	//	Vehicle Variables
	//
	///////////////////////////////////////////////////////////////////////////
	bool bIsWarping = false;
	Vector3 positionSinceWarpStarted = Vector3.zero;
	float finishWarpDistance = 0;
	/// <summary>
	/// Time.time of the last real change in bIsWarping, read through GetTimeSinceWarpChanged.
	/// </summary>
	float timeSinceWarpChanged = 0;
	Coroutine serverWarpCoroutine;
	float timeSinceLastWarp = 0.0f;
	EventInstance warpSoundInstance;
	private PlayerSpaceShipMovement movement;


	public bool IsWarping()
	{
		return bIsWarping;
	}

	public float GetTimeSinceWarpChanged()
	{
		return timeSinceWarpChanged;
	}
}
