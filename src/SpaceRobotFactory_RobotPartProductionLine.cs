/*
 * Server-driven conveyor. Once the network object is posted, the server starts the Simulate
 * coroutine, which moves rigidbodies along the start-to-end line each physics step. A moved body
 * that passes the end wraps back to the start, and any robots under it are shown again. Every
 * checkDistanceInterval of travel, the line pauses for a check that fails if players stand in
 * checkTrigger. Clients receive RPCs for the running state, the check animation and the running
 * sound, and while the line runs each client hides parts outside the cull segment.
 * AnimationEvent_FailRobot ragdolls players in the trigger and swaps nearby robots for spawned
 * dynamic copies.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using Game;
using HawkNetworking;
using UnityEngine;

internal class SpaceRobotFactory_RobotPartProductionLine : HawkNetworkBehaviour, IWobblySetBool
{
	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		this.RPC_CLIENT_SET_MOVING = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientSetMoving), RPCValidateMask.Server);
		this.RPC_CLIENT_PLAY_CHECK = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientPlayCheck), RPCValidateMask.Server);
		this.RPC_CLIENT_SET_MOVING_SOUND_PLAYING = networkObject.RegisterRPC(new HawkNetworkObject.RPCCallback(this.ClientSetMovingSoundPlaying), RPCValidateMask.Server);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		this.runningSound.gameObject.SetActive(false);
	}

	protected override void NetworkPost(HawkNetworkObject networkObject)
	{
		base.NetworkPost(networkObject);
		this.Set(true);
	}

	private IEnumerator UpdateRenderers()
	{
		// The first frame is skipped before the cull points are cached.
		yield return null;
		Vector3 cachedStartPos = this.startRendererCullTransform.position;
		Vector3 cachedEndPos = this.endRendererCullTransform.position;
		Vector3 normalized = (cachedEndPos - cachedStartPos).normalized;
		for (;;)
		{
			yield return null;
			foreach (SpaceRobotFactory_RobotPartProductionLineRenderer spaceRobotFactory_RobotPartProductionLineRenderer in this.renderers)
			{
				Vector3 position = spaceRobotFactory_RobotPartProductionLineRenderer.transform.position;
				// A renderer is enabled only between the two cull points, endpoints included.
				// Example: with start at x=0 and end at x=10, x=5 gives dots of 1 and -1, so it is
				// enabled. x=-1 fails the second test and x=12 fails the first. A point exactly on
				// an endpoint normalizes to zero, giving a dot of 0, which passes.
				if (Vector3.Dot((cachedEndPos - position).normalized, normalized) >= 0f)
				{
					if (Vector3.Dot((cachedStartPos - position).normalized, normalized) > 0f)
					{
						spaceRobotFactory_RobotPartProductionLineRenderer.SetRendererEnabled(false);
					}
					else
					{
						spaceRobotFactory_RobotPartProductionLineRenderer.SetRendererEnabled(true);
					}
				}
				else
				{
					spaceRobotFactory_RobotPartProductionLineRenderer.SetRendererEnabled(false);
				}
			}
		}
	}

	public void AnimationEvent_FailRobot()
	{
		HawkNetworkObject hawkNetworkObject = this.networkObject;
		if (hawkNetworkObject == null || !hawkNetworkObject.IsServer())
		{
			return;
		}
		// Server only. Each overlapping player drops what it holds, becomes non-grabbable, is
		// ragdolled with the ragdoll locked, and has both hands barred from grabbing.
		if (!this.checkTrigger)
		{
			return;
		}
		List<PlayerCharacter> overlappingPlayers = this.checkTrigger.GetOverlappingPlayers();
		if (overlappingPlayers.Count > 0)
		{
			foreach (PlayerCharacter playerCharacter in overlappingPlayers)
			{
				PlayerBody playerBody = playerCharacter.GetPlayerBody();
				if (playerBody)
				{
					playerBody.ForceLetGoEverything();
					playerBody.gameObject.AddComponent<NonGrabbable>();
				}
				RagdollController ragdollController = playerCharacter.GetRagdollController();
				if (ragdollController)
				{
					ragdollController.Ragdoll();
					ragdollController.LockRagdollState();
				}
				PlayerHand leftHand = playerBody.GetLeftHand();
				if (leftHand != null)
				{
					leftHand.SetIsAllowedToGrab(false);
				}
				PlayerHand rightHand = playerBody.GetRightHand();
				if (rightHand != null)
				{
					rightHand.SetIsAllowedToGrab(false);
				}
			}
		}
		HashSet<SpaceRobotFactory_RobotPartProductionLineRobot> hashSet = new HashSet<SpaceRobotFactory_RobotPartProductionLineRobot>();
		// The sphere of radius 1.5 around the trigger uses the mask int.MaxValue and ignores
		// trigger colliders. The HashSet collapses a robot with several colliders into one entry,
		// so each robot spawns one dynamic copy.
		foreach (Collider collider in Physics.OverlapSphere(this.checkTrigger.transform.position, 1.5f, int.MaxValue, QueryTriggerInteraction.Ignore))
		{
			SpaceRobotFactory_RobotPartProductionLineRobot robot = collider.GetComponentInParent<SpaceRobotFactory_RobotPartProductionLineRobot>();
			if (robot)
			{
				hashSet.Add(robot);
			}
		}
		foreach (SpaceRobotFactory_RobotPartProductionLineRobot spaceRobotFactory_RobotPartProductionLineRobot in hashSet)
		{
			spaceRobotFactory_RobotPartProductionLineRobot.ServerSpawnDynamic();
		}
	}

	/// <summary>
	/// Runs only on the server, because Set starts it only there. The direction and endpoints are
	/// cached once, so moving the transforms later has no effect on a running line.
	/// </summary>
	private IEnumerator Simulate()
	{
		Vector3 cachedStartPos = this.startTransform.position;
		Vector3 cachedEndPos = this.endTransform.position;
		Vector3 normalized = (cachedEndPos - cachedStartPos).normalized;
		List<SpaceRobotFactory_RobotPartProductionLineRobot> robotCache = new List<SpaceRobotFactory_RobotPartProductionLineRobot>();
		WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
		for (;;)
		{
			yield return fixedUpdate;
			if (this.bChecking)
			{
				bool bPassed = true;
				// The check passes unless at least one player overlaps checkTrigger.
				if (this.checkTrigger && this.checkTrigger.GetOverlappingPlayers().Count > 0)
				{
					bPassed = false;
				}
				this.networkObject.SendRPC(this.RPC_CLIENT_PLAY_CHECK, RPCRecievers.All, new object[] { bPassed });
				// bRunningSound records the last sound state sent, so each change is sent once.
				if (this.bRunningSound)
				{
					this.bRunningSound = false;
					this.networkObject.SendRPC(this.RPC_CLIENT_SET_MOVING_SOUND_PLAYING, RPCRecievers.All, new object[] { false });
				}
				this.checkAnimation.Sample();
				// Movement resumes only after the check animation stops playing.
				yield return new WaitUntil(() => !this.checkAnimation.isPlaying);
				this.bChecking = false;
			}
			else
			{
				if (!this.bRunningSound)
				{
					this.bRunningSound = true;
					this.networkObject.SendRPC(this.RPC_CLIENT_SET_MOVING_SOUND_PLAYING, RPCRecievers.All, new object[] { true });
				}
				// Example: speed 10 and a fixed step of 0.02 give 0.2 per step. The 5.50002
				// interval is reached on step 28 (5.6), leaving 0.09998 carried over. The body
				// still moves on that step, and the check starts on the next one.
				float step = this.movementSpeed * Time.fixedDeltaTime;
				this.distanceTravelled += step;
				if (this.distanceTravelled >= this.checkDistanceInterval)
				{
					this.distanceTravelled -= this.checkDistanceInterval;
					this.bChecking = true;
				}
				foreach (Rigidbody rigidbody in this.moveables)
				{
					Vector3 nextPosition = rigidbody.position;
					nextPosition += normalized * step;
					if (Vector3.Dot((cachedEndPos - nextPosition).normalized, normalized) < 0f)
					{
						// The overshoot is kept when wrapping. Example: with start at x=0 and end
						// at x=20, a next position of 20.1 becomes 0.1.
						nextPosition = cachedStartPos - (cachedEndPos - nextPosition);
						robotCache.Clear();
						rigidbody.GetComponentsInChildren<SpaceRobotFactory_RobotPartProductionLineRobot>(true, robotCache);
						foreach (SpaceRobotFactory_RobotPartProductionLineRobot spaceRobotFactory_RobotPartProductionLineRobot in robotCache)
						{
							spaceRobotFactory_RobotPartProductionLineRobot.ServerShow();
						}
					}
					rigidbody.MovePosition(nextPosition);
				}
			}
		}
	}

	/// <summary>
	/// Server only. The comparison uses bRunning, which ClientSetMoving writes. Any old coroutine
	/// is stopped first, so at most one Simulate runs. The sound is forced off, and Simulate
	/// switches it back on at its first moving step.
	/// </summary>
	public void Set(bool bValue)
	{
		HawkNetworkObject hawkNetworkObject = this.networkObject;
		if (hawkNetworkObject == null || !hawkNetworkObject.IsServer())
		{
			return;
		}
		if (this.bRunning == bValue)
		{
			return;
		}
		if (this.simulateCoroutine != null)
		{
			base.StopCoroutine(this.simulateCoroutine);
			this.simulateCoroutine = null;
		}
		if (bValue)
		{
			this.simulateCoroutine = base.StartCoroutine(this.Simulate());
		}
		if (this.bRunningSound)
		{
			this.bRunningSound = false;
			this.networkObject.SendRPC(this.RPC_CLIENT_SET_MOVING_SOUND_PLAYING, RPCRecievers.All, new object[] { false });
		}
		this.networkObject.SendRPC(this.RPC_CLIENT_SET_MOVING, true, RPCRecievers.AllClients, new object[] { bValue });
	}

	public void Toggle()
	{
		this.Set(!this.bRunning);
	}

	private void ClientSetMovingSoundPlaying(HawkNetReader reader, HawkRPCInfo info)
	{
		bool bPlaying = reader.ReadBoolean();
		if (!bPlaying)
		{
			// The emitter's cue is triggered before its object is deactivated.
			this.runningSound.TriggerCue();
		}
		this.runningSound.gameObject.SetActive(bPlaying);
	}

	private void ClientPlayCheck(HawkNetReader reader, HawkRPCInfo info)
	{
		bool bPassed = reader.ReadBoolean();
		if (this.checkAnimation)
		{
			// A missing clip for the result plays nothing.
			if (bPassed)
			{
				if (this.successCheckClip)
				{
					this.checkAnimation.Play(this.successCheckClip.name);
					return;
				}
			}
			else if (this.failCheckClip)
			{
				this.checkAnimation.Play(this.failCheckClip.name);
			}
		}
	}

	private void ClientSetMoving(HawkNetReader reader, HawkRPCInfo info)
	{
		this.bRunning = reader.ReadBoolean();
		// The renderer coroutine is restarted, so only one runs. When stopped, parts keep their
		// last culling state, and the stop one-shot plays in soundRoom.
		if (this.updateRenderersCoroutine != null)
		{
			base.StopCoroutine(this.updateRenderersCoroutine);
			this.updateRenderersCoroutine = null;
		}
		if (this.bRunning)
		{
			this.updateRenderersCoroutine = base.StartCoroutine(this.UpdateRenderers());
			return;
		}
		if (!string.IsNullOrEmpty(this.oneshotStopSound))
		{
			WobblySoundRoomManager.PlayOneShot(this.soundRoom, this.oneshotStopSound, base.transform.position);
		}
	}

	private byte RPC_CLIENT_SET_MOVING;

	private byte RPC_CLIENT_PLAY_CHECK;

	private byte RPC_CLIENT_SET_MOVING_SOUND_PLAYING;

	[SerializeField]
	private Transform startTransform;

	[SerializeField]
	private Transform endTransform;

	[SerializeField]
	private Transform startRendererCullTransform;

	[SerializeField]
	private Transform endRendererCullTransform;

	[SerializeField]
	private Rigidbody[] moveables;

	[SerializeField]
	private SpaceRobotFactory_RobotPartProductionLineRenderer[] renderers;

	[SerializeField]
	private Animation checkAnimation;

	[SerializeField]
	private AnimationClip successCheckClip;

	[SerializeField]
	private AnimationClip failCheckClip;

	[SerializeField]
	private WobblyPlayerCharacterTrigger checkTrigger;

	[SerializeField]
	private WobblySoundEmitter runningSound;

	[SerializeField]
	private SoundRoomData soundRoom;

	[SerializeField]
	private float movementSpeed = 10f;

	/// <summary>
	/// Distance of travel between checks, in the same units as movementSpeed × fixed time.
	/// </summary>
	[SerializeField]
	private float checkDistanceInterval = 5.50002f;

	[SerializeField]
	[EventRef]
	private string oneshotStopSound = "event:/Objects_Space/RobotFactory/Objects_Space_RobotFactory_ProductionLine_StoppedBeep";

	private Coroutine updateRenderersCoroutine;

	private Coroutine simulateCoroutine;

	private bool bRunning;

	/// <summary>
	/// Travel since the last check; the leftover past each interval is carried forward.
	/// </summary>
	private float distanceTravelled;

	private bool bChecking;

	private bool bRunningSound;
}
