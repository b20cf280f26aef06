/*
 * Drives a networked lift between a top and a bottom floor; the server runs all movement, and
 * clients only play sound and particle effects. The server entry points start a GoTo coroutine,
 * replacing any running one. GoTo switches the touch buttons off, closes the double door,
 * accelerates the rigidbody toward the target in fixed steps, then reopens the door and turns the
 * buttons back on. Players standing in the elevator area get a start camera, then an end camera
 * near the target, then their own view again. Two RPCs tell every client when movement starts or
 * stops and which one-shot effect to play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using UnityEngine;

public class AsteroidMiningElevator : HawkNetworkBehaviour
{
	/// <summary>
	/// RPC ids are assigned in RegisterRPCs and sent by GoTo to all receivers.
	/// </summary>
	private byte RPC_CLIENT_PLAY_FX;
	
	private byte RPC_CLIENT_SET_MOVING;

	[SerializeField]
	private Rigidbody liftRigidbody;

	[SerializeField]
	private float liftSpeed = 1f;

	[SerializeField]
	private float accelerationLiftSpeed = 0.1f;

	[SerializeField]
	private Transform topFloorTransform;

	[SerializeField]
	private Transform bottomFloorTransform;

	[SerializeField]
	private CameraFocus bottomCameraFocus;

	[SerializeField]
	private CameraFocus topCameraFocus;

	[SerializeField]
	private CameraFocus topCameraFocusAlternative;

	[SerializeField]
	private WobblyPlayerCharacterTriggerBase elevatorArea;

	[SerializeField]
	private AutomaticDoubleDoor doubleDoor;

	[SerializeField]
	private TouchButtonSet[] touchButtons;

	/// <summary>
	/// The serialized initial lock state; NetworkStart applies it with bForced, so the buttons are
	/// set even though the value has not changed.
	/// </summary>
	[SerializeField]
	private bool bLockButton;

	[SerializeField]
	private PlayerCharacterSpawnPoint[] spawnPoints;

	[SerializeField]
	private GravityArea liftFakeGravity;

	[SerializeField]
	private DeathArea deathArea;

	[SerializeField]
	private BaseParticle onDownParticleOneShot;

	[SerializeField]
	private BaseParticle onUpParticleOneShot;

	[SerializeField, EventRef]
	private string downSound;

	[SerializeField, EventRef]
	private string upSound;

	/// <summary>
	/// Only one GoTo runs at a time; each new floor request stops the previous one first.
	/// </summary>
	private Coroutine runningCoroutine;

	/// <summary>
	/// Set as soon as a trip starts, not when it ends, so ServerGoToNextFloor reverses direction
	/// even mid-travel.
	/// </summary>
	private bool bAtBottom;

	/// <summary>
	/// Client-side movement sound; a valid handle means one is playing.
	/// </summary>
	private EventInstance soundInstance;

	/// <summary>
	/// Speed in units per second, reset to zero by each GoTo and eased with MoveTowards every fixed
	/// step.
	/// </summary>
	private float currentSpeed;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_PLAY_FX = networkObject.RegisterRPC(ClientPlayFX, HawkNetworkObject.CLIENT_MASK);
		RPC_CLIENT_SET_MOVING = networkObject.RegisterRPC(ClientSetMoving, HawkNetworkObject.CLIENT_MASK);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		// Fake gravity stays off while idle; GoTo turns it on only for the length of a trip.
		liftFakeGravity.gameObject.SetActive(value: false);
		ServerSetButtonLocked(bLockButton, bForced: true);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (soundInstance.isValid())
		{
			soundInstance.stop(STOP_MODE.IMMEDIATE);
			soundInstance.release();
		}
	}

	public void ServerSpawnPlayersInElevator(IList<PlayerController> controllers)
	{
		if (controllers == null)
		{
			return;
		}
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
		if (!gamemode)
		{
			return;
		}
		int spawnIndex = 0;
		// With no spawn points, no controller is respawned and cameras are left unchanged.
		if (spawnPoints != null && spawnPoints.Length != 0)
		{
			for (int i = 0; i < controllers.Count; i++)
			{
				if (controllers[i])
				{
					if (topCameraFocus)
					{
						controllers[i].SetOwnerCameraFocus(topCameraFocus, bSmoothed: true);
					}
					// The modulo cycles through the spawn points: 5 players and 3 points use
					// points 0,1,2,0,1. Only non-null controllers advance spawnIndex, so null entries
					// don't skip a point.
					PlayerCharacterSpawnPoint spawnPoint = spawnPoints[spawnIndex % spawnPoints.Length];
					gamemode.RespawnPlayerCharacter(controllers[i], spawnPoint);
					spawnIndex++;
				}
			}
		}
	}

	public void ServerSpawnPlayersInElevatorAndLockDoors(IList<PlayerController> controllers)
	{
		ServerSpawnPlayersInElevator(controllers);
		ServerCloseDoors();
	}

	private void ServerCloseDoors()
	{
		if (doubleDoor)
		{
			doubleDoor.Set(bOpen: false);
		}
	}

	public void ServerSetDeathAreaActive(bool bEnabled)
	{
		if (deathArea)
		{
			deathArea.gameObject.SetActive(bEnabled);
		}
	}

	public void ServerGoToNextFloor()
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		if (bAtBottom)
		{
			ServerGoToTop();
		}
		else
		{
			ServerGoToBottom();
		}
	}

	public void ServerGoToBottom()
	{
		ServerGoToBottom(null);
	}

	public void ServerGoToTop()
	{
		ServerGoToTop(null);
	}

	public void ServerGoToBottom(Action onComplete = null)
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		// A stopped trip skips its ending, so the door, buttons and gravity stay as it left them
		// until the new GoTo finishes.
		if (runningCoroutine != null)
		{
			StopCoroutine(runningCoroutine);
		}
		// Going down runs at full liftSpeed and moves from the top camera to the bottom camera.
		runningCoroutine = StartCoroutine(GoTo(bottomFloorTransform, topCameraFocus, bottomCameraFocus, 100f, 1f, bFXTop: false, onComplete));
		bAtBottom = true;
	}

	public void ServerGoToTop(Action onComplete = null)
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		if (runningCoroutine != null)
		{
			StopCoroutine(runningCoroutine);
		}
		// Going up runs at 0.3 of liftSpeed and ends on the alternative top camera instead of
		// topCameraFocus.
		runningCoroutine = StartCoroutine(GoTo(topFloorTransform, bottomCameraFocus, topCameraFocusAlternative, 100f, 0.3f, bFXTop: true, onComplete));
		bAtBottom = false;
	}

	public void ServerSetButtonLocked(bool bLockButton, bool bForced = false)
	{
		if (networkObject == null || !networkObject.IsServer())
		{
			return;
		}
		// An unchanged lock state is skipped unless forced; a locked lift switches every button
		// off.
		if (this.bLockButton != bLockButton || bForced)
		{
			this.bLockButton = bLockButton;
			TouchButtonSet[] buttons = touchButtons;
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].SetOn(!bLockButton, fireEvent: true, true);
			}
		}
	}

	/// <summary>
	/// A null focus falls back to each overlapping player's own camera.
	/// </summary>
	private void SetCamera(CameraFocus cameraFocus)
	{
		if (cameraFocus)
		{
			if (!elevatorArea)
			{
				return;
			}
			PlayerCharacter[] overlappingPlayers = elevatorArea.GetOverlappingPlayers();
			foreach (PlayerCharacter playerCharacter in overlappingPlayers)
			{
				if (playerCharacter && playerCharacter.GetPlayerController())
				{
					playerCharacter.GetPlayerController().SetOwnerCameraFocus(cameraFocus, bSmoothed: true);
				}
			}
		}
		else
		{
			SetCameraToPlayer();
		}
	}

	private void SetCameraToPlayer()
	{
		if (!elevatorArea)
		{
			return;
		}
		PlayerCharacter[] overlappingPlayers = elevatorArea.GetOverlappingPlayers();
		foreach (PlayerCharacter playerCharacter in overlappingPlayers)
		{
			if (playerCharacter && playerCharacter.GetPlayerController())
			{
				playerCharacter.GetPlayerController().SetOwnerCameraFocusPlayer();
			}
		}
	}

	private IEnumerator GoTo(Transform transform, CameraFocus startCamera, CameraFocus endCamera, float changeCameraDistance = 100f, float liftSpeedMul = 1f, bool bFXTop = true, Action onComplete = null)
	{
		liftFakeGravity.gameObject.SetActive(value: true);
		// Within 10 units the trip counts as already there: no camera switches and no moving RPC,
		// though the door still closes and reopens.
		bool bBasicallyAlreadyAtTarget = Vector3.Distance(liftRigidbody.position, transform.position) < 10f;
		TouchButtonSet[] buttons = touchButtons;
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].SetOn(on: false, fireEvent: true, true);
		}
		currentSpeed = 0f;
		if (!bBasicallyAlreadyAtTarget)
		{
			SetCamera(startCamera);
		}
		if (doubleDoor)
		{
			doubleDoor.Set(bOpen: false);
			// Waits until the door finishes closing, or until the door object is gone.
			yield return new WaitUntil(() => !doubleDoor || doubleDoor.HasFinished());
		}
		bool bAtTarget = false;
		WaitForFixedUpdate forFixedUpdate = new WaitForFixedUpdate();
		bool bSetEndCamera = false;
		// The start time lets short trips skip the arrival FX below.
		float timeSinceAnimationStarted = Time.time;
		if (!bBasicallyAlreadyAtTarget)
		{
			networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, true, bFXTop);
		}
		while (!bAtTarget)
		{
			yield return forFixedUpdate;
			Vector3 position = liftRigidbody.position;
			Vector3 toTarget = transform.position - liftRigidbody.position;
			float magnitude = toTarget.magnitude;
			// Beyond 100 units the lift accelerates toward its cruise speed; closer in, it eases
			// toward 20% of that at half the acceleration. Example: liftSpeed 1 with multiplier
			// 0.3 gives a cruise target of 0.3 and an approach target of 0.06.
			if (magnitude > 100f)
			{
				currentSpeed = Mathf.MoveTowards(currentSpeed, liftSpeed * liftSpeedMul, accelerationLiftSpeed * Time.fixedDeltaTime);
			}
			else
			{
				currentSpeed = Mathf.MoveTowards(currentSpeed, liftSpeed * 0.2f * liftSpeedMul, accelerationLiftSpeed * 0.5f * Time.fixedDeltaTime);
			}
			// The end camera is set once, the first time the distance drops below
			// changeCameraDistance.
			if (magnitude < changeCameraDistance && !bSetEndCamera && !bBasicallyAlreadyAtTarget)
			{
				bSetEndCamera = true;
				SetCamera(endCamera);
			}
			float step = Time.fixedDeltaTime * currentSpeed;
			// When the remaining distance is shorter than this tick's step, the lift lands exactly
			// on the target and the loop ends, so it never overshoots.
			if (magnitude < step)
			{
				position += toTarget;
				bAtTarget = true;
			}
			else
			{
				position += toTarget.normalized * step;
			}
			liftRigidbody.MovePosition(position);
		}
		// Trips that took one second or less, such as when the lift was already in place, play no
		// FX.
		if (Time.time - timeSinceAnimationStarted > 1f)
		{
			networkObject.SendRPC(RPC_CLIENT_PLAY_FX, RPCRecievers.All, bFXTop);
		}
		networkObject.SendRPC(RPC_CLIENT_SET_MOVING, RPCRecievers.All, false);
		// Players keep the end camera for one second before getting their own view back and the
		// door opening.
		yield return new WaitForSeconds(1f);
		SetCameraToPlayer();
		if (doubleDoor)
		{
			doubleDoor.Set(bOpen: true);
			yield return new WaitUntil(() => !doubleDoor || doubleDoor.HasFinished());
		}
		// The buttons come back only when unlocked, so a lock set during the trip keeps them off.
		if (!bLockButton)
		{
			buttons = touchButtons;
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].SetOn(on: true, fireEvent: true, true);
			}
		}
		liftFakeGravity.gameObject.SetActive(value: false);
		// onComplete runs only after the door has opened and the buttons are restored.
		onComplete?.Invoke();
	}

	/// <summary>
	/// The payload is a start/stop flag, plus a direction flag that is read only when starting
	/// while no sound is playing.
	/// </summary>
	private void ClientSetMoving(HawkNetReader reader, HawkRPCInfo info)
	{
		if (reader.ReadBoolean())
		{
			// A start that arrives while a sound is already valid keeps the existing sound.
			if (!soundInstance.isValid())
			{
				string soundPath = (reader.ReadBoolean() ? upSound : downSound);
				if (!string.IsNullOrEmpty(soundPath))
				{
					soundInstance = RuntimeManager.CreateInstance(soundPath);
					RuntimeManager.AttachInstanceToGameObject(soundInstance, liftRigidbody.transform, null);
					soundInstance.start();
				}
			}
		}
		else if (soundInstance.isValid())
		{
			// triggerCue lets the FMOD event play past its sustain point; clearing the handle lets
			// the next start create a fresh instance.
			soundInstance.triggerCue();
			soundInstance.release();
			soundInstance.clearHandle();
		}
	}

	private void ClientPlayFX(HawkNetReader reader, HawkRPCInfo info)
	{
		// True plays the up effect and false the down one, matching bFXTop in GoTo.
		if (reader.ReadBoolean())
		{
			if (onUpParticleOneShot)
			{
				onUpParticleOneShot.Play();
			}
		}
		else if (onDownParticleOneShot)
		{
			onDownParticleOneShot.Play();
		}
	}
}
