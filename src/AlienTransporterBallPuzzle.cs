/*
 * Runs a networked ball puzzle in which players point their hands to pull a ball around. Pointing
 * changes for a player are delayed by 0.2 s, and only the latest state is broadcast to every peer.
 * Each peer then attaches particle effects and an animated line from each pointing hand to the
 * ball. On the server, the same handler starts a physics loop that accelerates the ball toward
 * every pointing hand. The ball is spawned from an addressable prefab, and its network ID is sent
 * buffered so that clients can look it up. Two fixed joints hold the ball in place: one while the
 * puzzle is locked, the other while no hand is pointing.
 */
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class AlienTransporterBallPuzzle : HawkNetworkSubBehaviour
{
	/// <summary>
	/// RPC ids, filled in by RegisterRPCs. They must be registered before any SendRPC below uses
	/// them.
	/// </summary>
	private byte RPC_CLIENT_SET_HANDFX_ON;
	private byte RPC_CLIENT_SET_BALL;
	private byte RPC_CLIENT_LOCK_BALL;

	[SerializeField]
	private float ballForce = 5f;

	[SerializeField]
	private Transform ballSpawnTransform;

	[SerializeField]
	private AssetReference ballPrefab;

	[SerializeField]
	private WobblyPlayerCharacterTriggerBase forceArea;

	[SerializeField]
	private BaseParticle handFXPrefab;

	[SerializeField]
	private LineRenderer handToBallLinePrefab;

	[SerializeField]
	[EventRef]
	private string ballSound = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_Orb";

	public Action<AlienTransporterBallPuzzle> onStartedGrabbingBall;
	public Action<AlienTransporterBallPuzzle> onStoppedGrabbingBall;
	public Action<AlienTransporterBallPuzzle> onBallSpawned;

	/// <summary>
	/// Holds one entry per hand that currently shows effects, keyed by hand joint. When the count
	/// goes from 0 to 1, grabbing starts (sound and event). When it goes from 1 to 0, grabbing
	/// stops. On the server, a count above zero also runs the ball movement loop and releases the
	/// temporary joint.
	/// </summary>
	private Dictionary<RagdollHandJoint, AlienTransporterBallPuzzleHandFX> spawnedHandFX = new Dictionary<RagdollHandJoint, AlienTransporterBallPuzzleHandFX>();

	/// <summary>
	/// Holds the pending delayed send for each player network ID and is created lazily. A newer
	/// send for the same player stops the older one, so only the last state inside the 0.2 s window
	/// reaches the network.
	/// </summary>
	private Dictionary<uint, Coroutine> serverPreSendingCoroutines;

	private HawkNetworkBehaviour ballInstance;

	private Rigidbody ballRigidbody;

	private Renderer ballRenderer;

	/// <summary>
	/// True while an asynchronous spawn is outstanding, so repeated spawn checks don't request a
	/// second ball.
	/// </summary>
	private bool bPendSpawningBall;

	private bool bIsBallLocked;

	private Coroutine serverBallMovementCoroutine;

	private Coroutine findBallCoroutine;

	/// <summary>
	/// The last requested spawn state. NetworkPost replays it for requests made before
	/// networkObject existed, and the spawn callback rechecks it in case the request was withdrawn
	/// while loading.
	/// </summary>
	private bool bShouldSpawn;

	/// <summary>
	/// FixedJoint that follows the puzzle lock state; tempLockJoint, separately, holds the ball
	/// while nobody points. Either joint alone pins the ball, and with no connected body a
	/// FixedJoint ties it to the world.
	/// </summary>
	private Joint lockedJoint;

	private Joint tempLockJoint;

	private EventInstance ballSoundInstance;

	private Coroutine ballSoundUpdateCoroutine;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		RPC_CLIENT_SET_HANDFX_ON = networkObject.RegisterRPC(ClientSetHandFXOn);
		RPC_CLIENT_SET_BALL = networkObject.RegisterRPC(ClientSetBall);
		RPC_CLIENT_LOCK_BALL = networkObject.RegisterRPC(ClientLockBall);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		forceArea.onServerPlayerExit += OnServerPlayerExit;
		forceArea.onServerLastPlayerExit += OnServerLastPlayerExit;
	}

	public override void NetworkPost(HawkNetworkObject networkObject)
	{
		base.NetworkPost(networkObject);

		// Applies any spawn request that arrived while networkObject was still null.
		ServerCheckBallSpawn(bShouldSpawn);
	}

	private void OnDisable()
	{
		if (ballInstance)
		{
			ballInstance.networkObject.Destroy();
		}
	}

	private void OnDestroy()
	{
		if (UnitySingleton<ParticleManager>.InstanceExists)
		{
			foreach (KeyValuePair<RagdollHandJoint, AlienTransporterBallPuzzleHandFX> pair in spawnedHandFX)
			{
				if (pair.Value != null)
				{
					pair.Value.Destroy();
				}
			}

			spawnedHandFX.Clear();
		}

		if (ballInstance)
		{
			ballInstance.networkObject.Destroy();
		}

		// These coroutines run on the shared NetworkCoroutine host rather than this behaviour, so
		// destroying this object would not stop them. They must be stopped by hand.
		if (serverPreSendingCoroutines != null && NetworkCoroutine.InstanceExists)
		{
			foreach (KeyValuePair<uint, Coroutine> pair in serverPreSendingCoroutines)
			{
				if (pair.Value != null)
				{
					NetworkCoroutine.GetRawInstance().StopCoroutine(pair.Value);
				}
			}
		}

		if (ballSoundInstance.isValid())
		{
			// Stops immediately here, whereas a normal stop of grabbing lets the sound fade out.
			ballSoundInstance.stop(STOP_MODE.IMMEDIATE);
			ballSoundInstance.release();
		}

		// Drops all subscribers so they aren't kept alive or called after destruction.
		this.onBallSpawned = null;
		this.onStartedGrabbingBall = null;
		this.onStoppedGrabbingBall = null;
	}

	private IEnumerator ServerBallMovementUpdate()
	{
		WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

		while (true)
		{
			yield return fixedUpdate;
			if (ballRigidbody)
			{
				Vector3 ballPosition = ballRigidbody.position;
				foreach (KeyValuePair<RagdollHandJoint, AlienTransporterBallPuzzleHandFX> pair in spawnedHandFX)
				{
					// Every pointing hand adds the same acceleration toward its anchor, whatever
					// the distance. With ballForce 5, one hand gives 5 m/s². Two hands on the same
					// side give 10, and two hands on opposite sides cancel.
					Vector3 direction = pair.Key.GetAnchorTransform().position - ballPosition;
					ballRigidbody.AddForce(direction.normalized * this.ballForce, ForceMode.Acceleration);
				}

				// Extension point for subclasses, called after the pulling forces for this physics
				// step.
				this.SimulateBallUpdate(ballRigidbody);
			}
		}		
	}

	protected virtual void SimulateBallUpdate(Rigidbody ballRigidbody)
	{
	}

	/// <summary>
	/// Sends an all-off hand state for each player inside the force area, which makes them release
	/// the ball.
	/// </summary>
	private void ServerExitAll()
	{
		if (forceArea)
		{
			List<PlayerCharacter> overlappingPlayers = forceArea.GetOverlappingPlayers();
			foreach (PlayerCharacter playerCharacter in overlappingPlayers)
			{
				OnServerPlayerExit(playerCharacter);
			}
		}
	}

	private void OnServerPlayerExit(PlayerCharacter playerCharacter)
	{
		AlienTransporterBallPuzzleHandData handData = default;
		handData.playerNetworkid = playerCharacter.networkObject.GetNetworkID();
		handData.bLeftHandFX = false;
		handData.bRightHandFX = false;

		ServerSendHandData(handData);
	}

	/// <summary>
	/// Both hands are read from the player's body, whichever joint triggered the call. Effects are
	/// requested only at the required mission stage and while the ball is unlocked; otherwise both
	/// flags are sent as off.
	/// </summary>
	public void OnPointingChanged(RagdollHandJoint handJoint, bool bPointing, bool bAtMissionRequiredStage)
	{
		if (!handJoint)
		{
			return;
		}

		PlayerCharacter playerCharacter = handJoint.GetPlayerCharacter();
		if (!playerCharacter)
		{
			return;
		}

		PlayerBody playerBody = playerCharacter.GetPlayerBody();
		if (!playerBody)
		{
			return;
		}

		AlienTransporterBallPuzzleHandData handData = default;
		handData.playerNetworkid = playerCharacter.networkObject.GetNetworkID();
		if (bAtMissionRequiredStage && !this.IsBallLocked())
		{
			handData.bLeftHandFX = playerBody.GetLeftHand().IsPointing();
			handData.bRightHandFX = playerBody.GetRightHand().IsPointing();
		}
		else
		{
			handData.bLeftHandFX = false;
			handData.bRightHandFX = false;
		}

		ServerSendHandData(handData);
	}
	private void ServerSendHandData(AlienTransporterBallPuzzleHandData handData)
	{
		if (this.serverPreSendingCoroutines == null)
		{
			this.serverPreSendingCoroutines = new Dictionary<uint, Coroutine>();
		}

		// Cancels the not-yet-sent state for this player so it is replaced, not queued.
		if (this.serverPreSendingCoroutines.TryGetValue(handData.playerNetworkid, out Coroutine existingCoroutine))
		{
			NetworkCoroutine.Instance.StopCoroutine(existingCoroutine);
		}

		if (NetworkCoroutine.Instance)
		{
			this.serverPreSendingCoroutines[handData.playerNetworkid] = NetworkCoroutine.Instance.StartCoroutine(SendHandDataCoroutine(handData));
		}
	}

	private IEnumerator SendHandDataCoroutine(AlienTransporterBallPuzzleHandData handData)
	{
		// Acts as a debounce. For example, pointing on at t=0 and off at t=0.1 stops the first
		// send, and only "off" is broadcast, at t=0.3.
		yield return new WaitForSeconds(0.2f);

		// Sent unbuffered to all peers. On the server, the same handler also drives ball movement
		// and the temporary lock.
		this.networkObject.SendRPC(RPC_CLIENT_SET_HANDFX_ON, RPCRecievers.All, handData.SerializeNonAlloc());
		// Removes the finished entry, so a later send finds nothing to stop.
		this.serverPreSendingCoroutines.Remove(handData.playerNetworkid);
	}

	public void ServerCheckBallSpawn(bool bShouldBallBeSpawned)
	{
		// Recorded before the null check, so NetworkPost can repeat this request once the network
		// object is ready.
		this.bShouldSpawn = bShouldBallBeSpawned;
		if (this.networkObject == null)
		{
			return;
		}

		if (bShouldBallBeSpawned)
		{
			// Spawns only with a valid addressable key and spawn point, no live ball and no spawn
			// already pending.
			if (!this.ballInstance && this.ballPrefab != null && this.ballPrefab.RuntimeKeyIsValid() && this.ballSpawnTransform && !this.bPendSpawningBall)
			{
				this.bPendSpawningBall = true;
				NetworkPrefab.SpawnNetworkPrefab(this.ballPrefab,
				(HawkNetworkBehaviour x) =>
				{
					this.bPendSpawningBall = false;

					if (x)
					{
						// If a ball appeared while loading, the older one is destroyed and the new
						// one kept.
						if (this.ballInstance)
						{
							this.ballInstance.networkObject.Destroy();
						}

						this.ballInstance = x;
						this.OnBallSpawned(this.ballInstance);

						// Unity null check: if this puzzle was destroyed while the spawn was
						// pending, the new ball is destroyed as well.
						if (!this)
						{
							x.networkObject.Destroy();
							return;
						}

						// The spawn request was withdrawn while loading, so the fresh ball
						// vanishes instead of being announced.
						if (!bShouldSpawn && this.ballInstance)
						{
							VanishComponent.VanishAndDestroy(this.ballInstance.gameObject);
						}
						else
						{
							// Buffered, so clients that join later also receive the ball's ID and
							// run ClientSetBall.
							this.networkObject.SendRPC(RPC_CLIENT_SET_BALL, true, RPCRecievers.All, this.ballInstance.networkObject.GetNetworkID());
						}
					}

				},
				this.ballSpawnTransform.position,
				this.ballSpawnTransform.rotation);
			}
		}
		else if (this.ballInstance)
		{
			VanishComponent.VanishAndDestroy(this.ballInstance.gameObject);
			this.ballInstance = null;
		}
	}

	private LineRenderer SpawnLineRenderer(Transform parent)
	{
		if (parent && this.handToBallLinePrefab)
		{
			// Parented at the hand anchor. UpdateLine uses this transform's position as the hand
			// end of the line.
			LineRenderer lineRenderer = UnityEngine.Object.Instantiate<LineRenderer>(this.handToBallLinePrefab, parent);
			lineRenderer.transform.localPosition = Vector3.zero;
			lineRenderer.transform.localRotation = Quaternion.identity;
			return lineRenderer;
		}

		return null;
	}

	private BaseParticle SpawnHandFX(Transform parent)
	{
		if (this.handFXPrefab)
		{
			// Takes a pooled particle from the ParticleManager rather than instantiating one.
			BaseParticle handFX = UnitySingleton<ParticleManager>.Instance.Pop(this.handFXPrefab);
			handFX.transform.parent = parent;
			handFX.transform.localPosition = Vector3.zero;
			handFX.transform.localRotation = Quaternion.identity;
			handFX.Play();
			return handFX;
		}

		return null;
	}

	/// <summary>
	/// Runs on the server and on clients once the ball is known. It caches the ball's components
	/// and adds the temporary joint so the ball stays still until someone points. A new ball has no
	/// lock joint, so the server reapplies the current lock state to it.
	/// </summary>
	private void OnBallSpawned(HawkNetworkBehaviour ballInstance)
	{
		this.ballRigidbody = ballInstance.GetComponent<Rigidbody>();
		this.ballRenderer = ballInstance.GetComponent<Renderer>();
		this.ServerSetTempLocked(true);
		if (this.networkObject.IsServer())
		{
			this.OnServerSetBallLocked(bIsBallLocked);
		}

		this.onBallSpawned?.Invoke(this);
	}

	private void OnServerLastPlayerExit(PlayerCharacter playerCharacter)
	{
		// When the last player leaves the force area, the ball is unlocked.
		ServerSetBallLocked(false);
	}

	/// <summary>
	/// Derives ball speed for the sound from the position change per step: fixed steps on the
	/// server, frames on clients. For example, 0.1 m moved over a 0.02 s fixed step gives a Speed
	/// of 5.
	/// </summary>
	private IEnumerator BallSoundUpdate()
	{
		Vector3 currentPosition = Vector3.zero;
		if (ballInstance)
		{
			currentPosition = ballInstance.transform.position;
		}

		WaitForFixedUpdate forFixedUpdate = new WaitForFixedUpdate();
		while (true)
		{
			float deltaTime;
			if (this.networkObject.IsServer())
			{
				yield return forFixedUpdate;
				deltaTime = Time.fixedDeltaTime;
			}
			else
			{
				yield return null;
				deltaTime = Time.deltaTime;
			}

			if (this.ballInstance)
			{
				this.ballSoundInstance.set3DAttributes(this.ballInstance.transform.position.To3DAttributes());
				Vector3 deltaPosition = this.ballInstance.transform.position - currentPosition;
				float speed = deltaPosition.magnitude / deltaTime;
				ballSoundInstance.setParameterByName("Speed", speed);
				currentPosition = this.ballInstance.transform.position;
			}
		}
	}

	protected virtual void OnStartedGrabbingBall()
	{
		if (!ballSoundInstance.isValid() && !string.IsNullOrEmpty(ballSound))
		{
			// A new event is created only when no valid instance exists, so repeated starts don't
			// stack sounds.
			ballSoundInstance = RuntimeManager.CreateInstance(ballSound);
			ballSoundInstance.start();
		}

		if (ballSoundUpdateCoroutine == null)
		{
			ballSoundUpdateCoroutine = StartCoroutine(this.BallSoundUpdate());
		}

		this.onStartedGrabbingBall?.Invoke(this);
	}

	protected virtual void OnStoppedGrabbingBall()
	{
		if(ballSoundUpdateCoroutine != null)
		{
			StopCoroutine(ballSoundUpdateCoroutine);
			ballSoundUpdateCoroutine = null;
		}

		if (ballSoundInstance.isValid())
		{
			ballSoundInstance.stop(STOP_MODE.ALLOWFADEOUT);
			ballSoundInstance.release();
			// Clearing the handle makes isValid false, so the next start creates a fresh instance.
			ballSoundInstance.clearHandle();
		}

		this.onStoppedGrabbingBall?.Invoke(this);
	}

	private IEnumerator UpdateLine(LineRenderer lineRenderer)
	{
		// The line has 20 points: index 0 is the ball and index 19 is the hand.
		Vector3[] positions = new Vector3[20];
		lineRenderer.positionCount = positions.Length;

		float smoothAnimLerp = 0;
		float offset = 0.0f;
		while (true)
		{
			yield return null;
			if (ballInstance)
			{
				lineRenderer.enabled = true;
				positions[0] = ballInstance.transform.position;
				positions[positions.Length - 1] = lineRenderer.transform.position;
				Vector3 p0 = positions[0];
				Vector3 pe = positions[positions.Length - 1];
				offset += Time.deltaTime * 2.0f;
				smoothAnimLerp += Time.deltaTime;
				// Swings between 0 and 1. Offset grows by 2 per second, so a full sag cycle takes
				// about 3.14 s.
				float animationBlend = (Mathf.Cos(offset) + 1.0f) / 2.0f;
				for (int i = 1; i < positions.Length - 1; ++i)
				{
					// Divides by 20 rather than 19, so interior points sit at 0.05 up to 0.90 of
					// the way to the hand.
					float lerp = (float)i / positions.Length;
					Vector3 point = Vector3.Lerp(p0, pe, lerp);
					// Converts lerp*360 degrees to radians. The sag is 0 at the ends and reaches
					// its lowest value, -0.8, at lerp 0.5.
					float yOffset = (Mathf.Cos(0.0174533f * lerp * 360) - 1.0f) * 0.4f;
					yOffset = Mathf.Lerp(0.0f, yOffset, animationBlend);
					point.y += yOffset;

					// Vector3.Lerp clamps smoothAnimLerp at 1, so over the first second the line
					// grows out from the ball toward the hand.
					positions[i] = Vector3.Lerp(p0, point, smoothAnimLerp);
				}

				positions[positions.Length - 1] = Vector3.Lerp(p0, pe, smoothAnimLerp);
				lineRenderer.SetPositions(positions);
			}
			else
			{
				// Hides the line while no ball exists, and shows it again once one appears.
				lineRenderer.enabled = false;
			}
		}
	}

	public void ServerDespawnBall()
	{
		if (this.networkObject == null || !this.networkObject.IsServer())
		{
			return;
		}

		if (this.ballInstance)
		{
			VanishComponent.VanishAndDestroy(this.ballInstance.gameObject);
			this.ballInstance = null;
		}
	}

	public void ServerSetBallLocked(bool bIsBallLocked)
	{
		// Compared before the server check, so a repeated value returns at once on any peer.
		if (this.bIsBallLocked == bIsBallLocked)
		{
			return;
		}

		if (this.networkObject == null || !this.networkObject.IsServer())
		{
			return;
		}

		this.bIsBallLocked = bIsBallLocked;

		this.OnServerSetBallLocked(bIsBallLocked);

		// Buffered, so later joiners receive the current lock state.
		this.networkObject.SendRPC(RPC_CLIENT_LOCK_BALL, true, RPCRecievers.All, bIsBallLocked);
	}

	void OnServerSetBallLocked(bool bIsBallLocked)
	{
		if (bIsBallLocked)
		{
			// Locking releases every player in the force area before the ball is pinned.
			this.ServerExitAll();
			if (this.ballInstance && !this.lockedJoint)
			{
				this.lockedJoint = this.ballInstance.gameObject.AddComponent<FixedJoint>();
			}
		}
		else
		{
			if (this.lockedJoint)
			{
				UnityEngine.Object.Destroy(this.lockedJoint);
			}
		}
	}

	void ServerSetTempLocked(bool bIsBallTempLocked)
	{
		if (bIsBallTempLocked)
		{
			if (this.ballInstance && !this.tempLockJoint)
			{
				this.tempLockJoint = this.ballInstance.gameObject.AddComponent<FixedJoint>();
			}
		}
		else
		{
			if (this.tempLockJoint)
			{
				UnityEngine.Object.Destroy(this.tempLockJoint);
			}
		}
	}

	/// <summary>
	/// Leaves the hand effects alone; these change through separate hand-data messages. While hands
	/// are present, locking stops the grabbing sound and event, and unlocking restarts them.
	/// </summary>
	private void ClientLockBall(HawkNetReader reader, HawkRPCInfo info)
	{
		this.bIsBallLocked = reader.ReadBoolean();
		if (this.spawnedHandFX.Count > 0)
		{
			if (this.bIsBallLocked)
			{
				this.OnStoppedGrabbingBall();
			}
			else
			{
				this.OnStartedGrabbingBall();
			}
		}
	}

	private void ClientSetBall(HawkNetReader reader, HawkRPCInfo info)
	{
		uint ballNetworkID = reader.ReadUInt32();

		if (this.findBallCoroutine != null)
		{
			StopCoroutine(this.findBallCoroutine);
		}

		// Any earlier wait is replaced, so only the newest ball ID is resolved. On the server the
		// ball is usually set already, and the identity check skips a second OnBallSpawned.
		this.findBallCoroutine = StartCoroutine(NetworkCoroutine.WaitUntillNetworkObjectAvaliable(ballNetworkID, (HawkNetworkBehaviour x) =>
		{
			if (x)
			{
				if (x != this.ballInstance)
				{
					this.ballInstance = x;
					this.OnBallSpawned(this.ballInstance);
				}
			}
		}));
	}

	private void ClientSetHandFXOn(HawkNetReader reader, HawkRPCInfo info)
	{
		AlienTransporterBallPuzzleHandData handData = reader.ReadBytesAndSize().Deserialize<AlienTransporterBallPuzzleHandData>();

		PlayerCharacter playerCharacter = UnitySingleton<GameInstance>.Instance.GetPlayerCharacterByNetworkID(handData.playerNetworkid);

		if (playerCharacter)
		{
			PlayerBody playerBody = playerCharacter.GetPlayerBody();
			RagdollHandJoint leftHand = playerBody.GetLeftHand();
			RagdollHandJoint rightHand = playerBody.GetRightHand();

			if(handData.bLeftHandFX)
			{
				// A hand that already has effects is skipped, so repeated "on" messages are
				// harmless.
				if (!spawnedHandFX.ContainsKey(leftHand))
				{
					AlienTransporterBallPuzzleHandFX handFX = new AlienTransporterBallPuzzleHandFX();
					handFX.handFXInstance = this.SpawnHandFX(leftHand.GetAnchorTransform());
					handFX.ballLineRenderer = this.SpawnLineRenderer(leftHand.GetAnchorTransform());
					if (handFX.ballLineRenderer)
					{
						handFX.updateLineCoroutine = this.StartCoroutine(this.UpdateLine(handFX.ballLineRenderer));
					}

					spawnedHandFX[leftHand] = handFX;

					// The first hand to start pointing begins grabbing.
					if (spawnedHandFX.Count == 1)
					{
						OnStartedGrabbingBall();
					}
				}
			}
			else
			{
				// Removing the last hand's effects stops grabbing.
				if(spawnedHandFX.TryGetValue(leftHand, out AlienTransporterBallPuzzleHandFX handFX))
				{
					handFX.Destroy();
					if (handFX.updateLineCoroutine != null)
					{
						StopCoroutine(handFX.updateLineCoroutine);
					}
					if (spawnedHandFX.Remove(leftHand) && + spawnedHandFX.Count == 0)
					{
						OnStoppedGrabbingBall();
					}
				}
			}

			if (handData.bRightHandFX)
			{
				if (!spawnedHandFX.ContainsKey(rightHand))
				{
					AlienTransporterBallPuzzleHandFX handFX = new AlienTransporterBallPuzzleHandFX();
					handFX.handFXInstance = this.SpawnHandFX(rightHand.GetAnchorTransform());
					handFX.ballLineRenderer = this.SpawnLineRenderer(rightHand.GetAnchorTransform());
					if (handFX.ballLineRenderer && handFX.ballLineRenderer.enabled)
					{
						handFX.updateLineCoroutine = this.StartCoroutine(this.UpdateLine(handFX.ballLineRenderer));
					}

					spawnedHandFX[rightHand] = handFX;

					if (spawnedHandFX.Count == 1)
					{
						this.OnStartedGrabbingBall();
					}

				}
			}
			else
			{
				if (spawnedHandFX.TryGetValue(rightHand, out AlienTransporterBallPuzzleHandFX handFX))
				{
					handFX.Destroy();
					if (handFX.updateLineCoroutine != null)
					{
						StopCoroutine(handFX.updateLineCoroutine);
					}
					if (spawnedHandFX.Remove(rightHand) && +spawnedHandFX.Count == 0)
					{
						this.OnStoppedGrabbingBall();
					}
				}
			}
		}

		// Server-only physics: while any hand points, the movement loop runs and the temporary
		// joint is released so forces can move the ball. When no hand points, the loop stops and
		// the ball is pinned again.
		if (this.networkObject.IsServer())
		{
			if (this.spawnedHandFX.Count > 0)
			{
				if (this.serverBallMovementCoroutine == null)
				{
					this.serverBallMovementCoroutine = this.StartCoroutine(this.ServerBallMovementUpdate());
				}
				this.ServerSetTempLocked(false);
			}
			else
			{
				if (this.serverBallMovementCoroutine != null)
				{
					StopCoroutine(this.serverBallMovementCoroutine);
					this.serverBallMovementCoroutine = null;
				}
				this.ServerSetTempLocked(true);
			}
		}
	}

	public bool IsBallLocked()
	{
		return this.bIsBallLocked;
	}

	public bool IsGrabbing(RagdollHandJoint ragdollHandJoint)
	{
		// True only while this joint has effects, meaning its pointing was broadcast as on.
		return this.spawnedHandFX.ContainsKey(ragdollHandJoint);
	}

	public bool HasPlayersGrabbing()
	{
		return this.spawnedHandFX.Count > 0;
	}

	public HawkNetworkBehaviour GetBallInstance()
	{
		return this.ballInstance;
	}

	public Renderer GetBallRenderer()
	{
		return this.ballRenderer;
	}
}
