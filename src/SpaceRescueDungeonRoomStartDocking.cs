/*
 * Runs the server-driven docking sequence for the start room. The server sends the docking sound
 * to each job player's owner and tells all clients to play the docking animation and raise
 * onDockingStarted. After the animation it triggers the door-attached sound, spawns fires and
 * wobblies through the generator, calls the completion callback and finally opens the dock doors.
 * A second start is ignored once a sequence has begun. A client's docking sound stops when its
 * last controller leaves the job or when the object is destroyed.
 */
using System.Collections;
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

public class SpaceRescueDungeonRoomStartDocking : HawkNetworkSubBehaviour
{
	[SerializeField]
	[EventRef]
	private string dockingSound = "event:/Objects_Space/SpaceRescueJob/Objects_2D_Space_SpaceRescue_DockingSequence";

	[SerializeField]
	[EventRef]
	private string doorAttachedSound = "event:/Objects_Space/SpaceRescueJob/Objects_Space_SpaceRescue_Docking_DoorAttaching";

	[SerializeField]
	private AutomaticDoor[] dockDoors;

	[SerializeField]
	private PlayerControllersRadius shakeRadius;

	[SerializeField]
	private CameraShakeSettings dockShake;

	[SerializeField]
	private Animation dockingAnimation;

	[SerializeField]
	private AnimationClip dockingClip;

	[SerializeField]
	private Transform doorAttachedSoundOverride;

	public UnityEvent onDockingStarted;

	private byte RPC_CLIENT_DOCKING_STARTED;

	private byte RPC_CLIENT_TRIGGER_DOCKING_SOUND;

	private byte RPC_CLIENT_STOP_DOCKING_SOUND;

	private byte RPC_CLIENT_TRIGGER_ATTACHED;

	private Coroutine dockingCutsceneCoroutine;

	/// <summary>
	/// The isValid checks stop a client from starting a second copy of the sound and release the
	/// instance only while it is valid.
	/// </summary>
	private EventInstance dockingInstance;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_DOCKING_STARTED = networkObject.RegisterRPC(ClientDockingStarted, RPCValidateMask.Server);
		RPC_CLIENT_TRIGGER_DOCKING_SOUND = networkObject.RegisterRPC(ClientTriggerDockingSound, RPCValidateMask.Server);
		RPC_CLIENT_STOP_DOCKING_SOUND = networkObject.RegisterRPC(ClientStopDockingSound, RPCValidateMask.Server);
		RPC_CLIENT_TRIGGER_ATTACHED = networkObject.RegisterRPC(ClientTriggerAttached, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
	}

	/// <summary>
	/// Stops and releases a docking sound that is still playing, so it does not keep running after
	/// the object is gone.
	/// </summary>
	private void OnDestroy()
	{
		if (dockingInstance.isValid())
		{
			dockingInstance.stop(STOP_MODE.IMMEDIATE);
			dockingInstance.release();
		}
	}

	internal void ServerStartDockingCutscene(SpaceRescueJobMission jobMission, SpaceRescueDungeonGenerator generator, System.Action onDockingComplete)
	{
		if (dockingCutsceneCoroutine != null || networkObject == null || !networkObject.IsServer() || !jobMission || !generator)
		{
			return;
		}
		dockingCutsceneCoroutine = StartCoroutine(StartDockingCutscene());
		IEnumerator StartDockingCutscene()
		{
			if (jobMission)
			{
				// One RPC is sent per controller, so an owner with several controllers can get
				// repeats; ClientTriggerDockingSound ignores them while its instance is valid.
				jobMission.IterateControllersOnJob(delegate(PlayerController x)
				{
					if (x)
					{
						networkObject.SendRPC(RPC_CLIENT_TRIGGER_DOCKING_SOUND, x.networkObject.GetOwner());
					}
				});
			}
			networkObject.SendRPC(RPC_CLIENT_DOCKING_STARTED, RPCRecievers.All);
			if (dockingAnimation)
			{
				// Waits on this object's own dockingAnimation; without one, only the fixed delay
				// below applies.
				yield return new WaitUntil(() => !dockingAnimation.isPlaying);
			}
			// The fixed pauses are 0.2 seconds before attaching and 1.5 seconds after the
			// completion callback before the doors open.
			yield return new WaitForSeconds(0.2f);
			networkObject.SendRPC(RPC_CLIENT_TRIGGER_ATTACHED, RPCRecievers.All);
			if (generator)
			{
				generator.SpawnFires();
				generator.SpawnWobblies();
			}
			onDockingComplete?.Invoke();
			yield return new WaitForSeconds(1.5f);
			if (dockDoors != null)
			{
				foreach (AutomaticDoor automaticDoor in dockDoors)
				{
					if (automaticDoor)
					{
						automaticDoor.Set(b: true);
					}
				}
			}
		}
	}

	internal void ServerPlayerLeftJob(SpaceRescueJobMission jobMission, PlayerController controller)
	{
		if (networkObject == null || !networkObject.IsServer() || !controller)
		{
			return;
		}
		// Returns early if another controller on the job has the same owner, so that connection
		// keeps its sound until its last controller leaves.
		foreach (PlayerController controllersOnJob in jobMission.GetControllersOnJob())
		{
			if (controllersOnJob != controller && controllersOnJob.networkObject.GetOwner() == controller.networkObject.GetOwner())
			{
				return;
			}
		}
		networkObject.SendRPC(RPC_CLIENT_STOP_DOCKING_SOUND, controller.networkObject.GetOwner());
	}

	public void ShakeCameras()
	{
		if (shakeRadius)
		{
			foreach (PlayerController playerController in shakeRadius.GetPlayerControllers())
			{
				playerController.ShakeCamera(dockShake);
			}
		}
	}

	private void ClientTriggerDockingSound(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!dockingInstance.isValid() && !string.IsNullOrEmpty(dockingSound))
		{
			dockingInstance = RuntimeManager.CreateInstance(dockingSound);
			dockingInstance.start();
		}
	}

	private void ClientStopDockingSound(HawkNetReader reader, HawkRPCInfo info)
	{
		if (dockingInstance.isValid())
		{
			dockingInstance.stop(STOP_MODE.IMMEDIATE);
			dockingInstance.release();
		}
	}

	private void ClientTriggerAttached(HawkNetReader reader, HawkRPCInfo info)
	{
		// The one-shot plays only when an override transform is set, and at that transform's
		// position.
		if (!string.IsNullOrEmpty(doorAttachedSound) && doorAttachedSoundOverride)
		{
			RuntimeManager.PlayOneShot(doorAttachedSound, doorAttachedSoundOverride.transform.position);
		}
	}

	private void ClientDockingStarted(HawkNetReader reader, HawkRPCInfo info)
	{
		if (dockingAnimation && dockingClip)
		{
			dockingAnimation.Play(dockingClip.name);
		}
		onDockingStarted?.Invoke();
	}
}
