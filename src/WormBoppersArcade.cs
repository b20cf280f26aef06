/*
 * Runs a whack-a-worm arcade game. When the local player enters, GameUpdate raises a random free
 * worm at gaps that shrink as gameSpeed grows. A hit raises score and speed through OnSuccessHit,
 * and a miss in OnFailedHit ends the run, plays the fail sound and ejects the player. Score and
 * fail sound go through server RPCs accepted only from the driver's owner and rebroadcast to every
 * client. Music moves from the idle sim track to the game track on entry, to the fail oneshot on a
 * miss, then back.
 */
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using Rewired;
using TMPro;
using UnityEngine;

internal class WormBoppersArcade : HawkNetworkBehaviour, IWobblySoundRoomChangeable
{
	/// <summary>
	/// Upper bound for gameSpeed; at +0.1 per hit from 1, it is reached after 40 hits.
	/// </summary>
	private const float MaxGameSpeed = 5f;

	/// <summary>
	/// Cap on the speed used by HideWormAfterSeconds, so a raised worm stays up at least 1 / 2.5 =
	/// 0.4 s even when gameSpeed is 5.
	/// </summary>
	private const float MaxHideWormGameSpeed = 2.5f;

	private const float TimeTillWormHides = 1f;

	private const float TimeTillNextWormMin = 1f;

	private const float TimeTillNextWormMax = 3f;

	private byte RPC_CLIENT_SET_SCORE;

	private byte RPC_SERVER_SET_SCORE;

	private byte RPC_CLIENT_PLAY_FAIL;

	private byte RPC_SERVER_PLAY_FAIL;

	[SerializeField]
	private ActionEnterExitInteract actionEnter;

	[SerializeField]
	private TextMeshPro scoreText;

	[SerializeField]
	private WormBoppersArcadeWorm[] worms;

	[SerializeField]
	private GameObject[] showWhenActive;

	[SerializeField]
	private GameObject[] showWhenNotActive;

	[SerializeField]
	[EventRef]
	private string musicSimTrack;

	[SerializeField]
	[EventRef]
	private string musicGameTrack;

	[SerializeField]
	[EventRef]
	private string failOneshot;

	[SerializeField]
	private SoundRoomData soundRoom;

	private Coroutine gameCoroutine;

	private int score;

	private float gameSpeed;

	/// <summary>
	/// One pending hide timer per raised worm; entries are replaced when a worm is raised again and
	/// cleared on a hit or a miss.
	/// </summary>
	private Dictionary<WormBoppersArcadeWorm, Coroutine> hideWormCoroutineDic;

	/// <summary>
	/// The single FMOD instance for whichever track is playing; each switch stops and releases it
	/// before creating the next.
	/// </summary>
	private EventInstance musicInstance;

	private Coroutine failOneshotMusicCoroutine;

	public static event System.Action<WormBoppersArcade, int> onScoreUpdated;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		// Client RPCs are accepted only from the server; both server RPCs go through
		// OnValidateSetScore, so only the current driver's owner can set the score or trigger the
		// fail sound.
		RPC_CLIENT_SET_SCORE = networkObject.RegisterRPC(ClientSetScore, RPCValidateMask.Server);
		RPC_SERVER_SET_SCORE = networkObject.RegisterRPC(ServerSetScore, OnValidateSetScore);
		RPC_CLIENT_PLAY_FAIL = networkObject.RegisterRPC(ClientPlayFail, RPCValidateMask.Server);
		RPC_SERVER_PLAY_FAIL = networkObject.RegisterRPC(ServerPlayFail, OnValidateSetScore);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		actionEnter.onPlayerEntered += OnPlayerEntered;
		actionEnter.onPlayerExited += OnPlayerExited;
		actionEnter.isAllowedToInteract.AddCallback(IsAllowedToInteract);
		foreach (WormBoppersArcadeWorm wormBoppersArcadeWorm in worms)
		{
			wormBoppersArcadeWorm.onSuccessHit += OnSuccessHit;
			wormBoppersArcadeWorm.onFailedHit += OnFailedHit;
		}
		if (!musicInstance.isValid() && !string.IsNullOrEmpty(musicSimTrack))
		{
			musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, musicSimTrack);
			musicInstance.set3DAttributes(base.transform.position.To3DAttributes());
			musicInstance.start();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (musicInstance.isValid())
		{
			musicInstance.stop(STOP_MODE.IMMEDIATE);
			WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
		}
	}

	/// <summary>
	/// Waits out the fail oneshot, then replaces it with the idle sim track; ClientPlayFail passes
	/// the oneshot's length so the swap happens as it ends.
	/// </summary>
	private IEnumerator FailOneshotMusic(float duration)
	{
		yield return new WaitForSeconds(duration);
		if (musicInstance.isValid())
		{
			musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
			musicInstance.clearHandle();
		}
		if (!string.IsNullOrEmpty(musicSimTrack))
		{
			musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, musicSimTrack);
			musicInstance.set3DAttributes(base.transform.position.To3DAttributes());
			musicInstance.start();
		}
	}

	/// <summary>
	/// Ends the run: stops the spawn loop, starts the fail sequence and cancels every pending hide
	/// timer so none lowers a worm afterwards.
	/// </summary>
	private void OnFailedHit(WormBoppersArcadeWorm arcadeWorm)
	{
		if (gameCoroutine != null)
		{
			StopCoroutine(gameCoroutine);
			gameCoroutine = null;
		}
		StartCoroutine(DisplayFail());
		if (hideWormCoroutineDic != null)
		{
			foreach (Coroutine hideCoroutine in hideWormCoroutineDic.Values)
			{
				StopCoroutine(hideCoroutine);
			}
			hideWormCoroutineDic.Clear();
		}
	}

	private void OnSuccessHit(WormBoppersArcadeWorm arcadeWorm)
	{
		score++;
		// Speed starts at 1 in GameUpdate, so after 10 hits it is 2 and spawn gaps fall to 0.5-1.5
		// s.
		gameSpeed += 0.1f;
		if (gameSpeed > MaxGameSpeed)
		{
			gameSpeed = MaxGameSpeed;
		}
		networkObject.SendRPC(RPC_SERVER_SET_SCORE, RPCRecievers.Server, score);
		WormBoppersArcade.onScoreUpdated?.Invoke(this, score);
		if (hideWormCoroutineDic != null && hideWormCoroutineDic.TryGetValue(arcadeWorm, out var value))
		{
			StopCoroutine(value);
			hideWormCoroutineDic.Remove(arcadeWorm);
		}
	}

	/// <summary>
	/// Spawn loop started on entry: resets score and speed, then each frame checks whether the
	/// random gap has passed and raises the next worm.
	/// </summary>
	private IEnumerator GameUpdate()
	{
		float timeSinceStarted = Time.time;
		float timeTillNextWorm = UnityEngine.Random.Range(TimeTillNextWormMin, TimeTillNextWormMax);
		score = 0;
		gameSpeed = 1f;
		while (true)
		{
			yield return null;
			if (Time.time - timeSinceStarted > timeTillNextWorm)
			{
				timeSinceStarted = Time.time;
				// Both bounds divide by gameSpeed: at speed 2 the next gap is 0.5-1.5 s, at speed
				// 5 it is 0.2-0.6 s.
				timeTillNextWorm = UnityEngine.Random.Range(TimeTillNextWormMin / gameSpeed, TimeTillNextWormMax / gameSpeed);
				OwnerDisplayNextWorm();
			}
		}
	}

	private void OwnerDisplayNextWorm()
	{
		// Swaps each slot with a random slot so the first free worm found below is a random one.
		for (int i = 0; i < worms.Length; i++)
		{
			WormBoppersArcadeWorm wormBoppersArcadeWorm = worms[i];
			int swapIndex = UnityEngine.Random.Range(0, worms.Length);
			worms[i] = worms[swapIndex];
			worms[swapIndex] = wormBoppersArcadeWorm;
		}
		if (hideWormCoroutineDic == null)
		{
			hideWormCoroutineDic = new Dictionary<WormBoppersArcadeWorm, Coroutine>();
		}
		for (int j = 0; j < worms.Length; j++)
		{
			WormBoppersArcadeWorm worm = worms[j];
			// Only a worm that is down and not animating can be raised; at most one is raised per
			// call, and none if all are busy.
			if (!worm.IsPlayingAnimation() && !worm.IsUp())
			{
				// About 70% of raises show a worm and 30% a miner; hitting a miner counts as a
				// miss, while letting it hide does not.
				bool bIsWorm = UnityEngine.Random.value > 0.3f;
				worm.OwnerSetModel(bIsWorm);
				worm.OwnerUp();
				if (hideWormCoroutineDic.TryGetValue(worm, out var value))
				{
					StopCoroutine(value);
				}
				hideWormCoroutineDic[worm] = StartCoroutine(HideWormAfterSeconds(worm));
				break;
			}
		}
	}

	/// <summary>
	/// Runs for every player who enters: all clients give the worms the enter action used by their
	/// ValidateOwner and refresh visuals and music, while only the entering player's client blocks
	/// pet following and interaction, resets the score and starts the game.
	/// </summary>
	private void OnPlayerEntered(PlayerController controller)
	{
		foreach (WormBoppersArcadeWorm wormBoppersArcadeWorm in worms)
		{
			wormBoppersArcadeWorm.SetActionInteract(actionEnter);
		}
		UpdateActive();
		if (controller.IsLocal())
		{
			PlayerControllerPet playerControllerPet = controller.GetPlayerControllerPet();
			if (playerControllerPet)
			{
				Pet activePet = playerControllerPet.GetActivePet();
				if (activePet && activePet.GetPetMovement() && activePet.GetPetMovement().IsPetFollowing())
				{
					playerControllerPet.ClientSetAllowedPet(this, isAllowed: false);
				}
			}
			PlayerControllerInteractor playerControllerInteractor = controller.GetPlayerControllerInteractor();
			if (playerControllerInteractor)
			{
				playerControllerInteractor.SetInteratorInputEnabled(this, isEnabled: false);
			}
			// Sends 0 through the server so every client's score display resets for the new run.
			networkObject?.SendRPC(RPC_SERVER_SET_SCORE, RPCRecievers.Server, 0);
			if (gameCoroutine == null)
			{
				gameCoroutine = StartCoroutine(GameUpdate());
			}
			foreach (WormBoppersArcadeWorm worm in worms)
			{
				worm.ShowGlyth(controller);
			}
		}
	}

	/// <summary>
	/// Stops the spawn loop whoever leaves, then restores the local player's pet and interaction
	/// and hides their glyphs.
	/// </summary>
	private void OnPlayerExited(PlayerController controller)
	{
		UpdateActive();
		if (gameCoroutine != null)
		{
			StopCoroutine(gameCoroutine);
			gameCoroutine = null;
		}
		if (!controller || !controller.IsLocal())
		{
			return;
		}
		PlayerControllerPet playerControllerPet = controller.GetPlayerControllerPet();
		if (playerControllerPet && !playerControllerPet.GetActivePet())
		{
			playerControllerPet.ClientSetAllowedPet(this, isAllowed: true);
		}
		PlayerControllerInteractor playerControllerInteractor = controller.GetPlayerControllerInteractor();
		if (playerControllerInteractor)
		{
			playerControllerInteractor.SetInteratorInputEnabled(this, isEnabled: true);
		}
		foreach (WormBoppersArcadeWorm wormBoppersArcadeWorm in worms)
		{
			wormBoppersArcadeWorm.HideGlyth(controller);
		}
	}

	/// <summary>
	/// Switches the two object groups by whether anyone is inside; on becoming occupied it stops
	/// any music and any pending return to the sim track and starts the game track.
	/// </summary>
	private void UpdateActive()
	{
		bool isOccupied = actionEnter.GetControllersInVehicleCount() > 0;
		if (showWhenActive != null)
		{
			foreach (GameObject gameObject in showWhenActive)
			{
				gameObject.SetActive(isOccupied);
			}
		}
		if (showWhenNotActive != null)
		{
			foreach (GameObject idleObject in showWhenNotActive)
			{
				idleObject.SetActive(!isOccupied);
			}
		}
		if (!isOccupied)
		{
			return;
		}
		if (musicInstance.isValid())
		{
			musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
			musicInstance.clearHandle();
		}
		if (failOneshotMusicCoroutine != null)
		{
			StopCoroutine(failOneshotMusicCoroutine);
			failOneshotMusicCoroutine = null;
		}
		if (!string.IsNullOrEmpty(musicGameTrack))
		{
			musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, musicGameTrack);
			musicInstance.set3DAttributes(base.transform.position.To3DAttributes());
			musicInstance.start();
		}
	}

	private void ServerPlayFail(HawkNetReader reader, HawkRPCInfo info)
	{
		networkObject.SendRPC(RPC_CLIENT_PLAY_FAIL, RPCRecievers.All);
	}

	/// <summary>
	/// Replaces the current track with the fail oneshot and schedules the return to the sim track
	/// after its length.
	/// </summary>
	private void ClientPlayFail(HawkNetReader reader, HawkRPCInfo info)
	{
		if (failOneshotMusicCoroutine != null)
		{
			StopCoroutine(failOneshotMusicCoroutine);
			failOneshotMusicCoroutine = null;
		}
		if (musicInstance.isValid())
		{
			musicInstance.stop(STOP_MODE.ALLOWFADEOUT);
			WobblySoundRoomManager.ReleaseInstance(soundRoom, musicInstance);
			musicInstance.clearHandle();
		}
		if (!string.IsNullOrEmpty(failOneshot))
		{
			musicInstance = WobblySoundRoomManager.CreateInstance(soundRoom, failOneshot);
			musicInstance.set3DAttributes(base.transform.position.To3DAttributes());
			musicInstance.start();
			musicInstance.getDescription(out var description);
			description.getLength(out var length);
			// FMOD reports length in milliseconds: a 2500 ms oneshot gives a 2.5 s wait.
			failOneshotMusicCoroutine = StartCoroutine(FailOneshotMusic((float)length / 1000f));
		}
	}

	private void ServerSetScore(HawkNetReader reader, HawkRPCInfo info)
	{
		int value = reader.ReadInt32();
		networkObject.SendRPC(RPC_CLIENT_SET_SCORE, RPCRecievers.All, value);
	}

	/// <summary>
	/// Shared validator for both server RPCs: passes only when a driver exists and the sender owns
	/// the driver's network object.
	/// </summary>
	private bool OnValidateSetScore(HawkRPCValidateInfo validateInfo)
	{
		if (!actionEnter)
		{
			return false;
		}
		if (!actionEnter.GetDriverController())
		{
			return false;
		}
		return actionEnter.GetDriverController().networkObject.GetOwner() == validateInfo.sender;
	}

	private void ClientSetScore(HawkNetReader reader, HawkRPCInfo info)
	{
		int newScore = reader.ReadInt32();
		if (scoreText)
		{
			scoreText.text = newScore.ToString();
		}
	}

	/// <summary>
	/// Entry is allowed only while nobody is driving, so one player plays at a time.
	/// </summary>
	private bool IsAllowedToInteract(PlayerController controller)
	{
		return !actionEnter.GetDriverController();
	}

	public void SetSoundRoom(SoundRoom soundRoom)
	{
		if (musicInstance.isValid())
		{
			WobblySoundRoomManager.ChangeSoundRoom(musicInstance, this.soundRoom.soundRoom, soundRoom);
		}
		this.soundRoom.soundRoom = soundRoom;
	}

	/// <summary>
	/// Lowers every worm with the failure event off, so OnFailedHit is not raised again, and hides
	/// the driver's glyphs; after 1 s it asks the server for the fail sound, after another 1 s the
	/// driver exits.
	/// </summary>
	private IEnumerator DisplayFail()
	{
		foreach (WormBoppersArcadeWorm wormBoppersArcadeWorm in worms)
		{
			wormBoppersArcadeWorm.OwnerDown(bCallFailureEvent: false);
			if (actionEnter.GetDriverController())
			{
				wormBoppersArcadeWorm.HideGlyth(actionEnter.GetDriverController());
			}
		}
		yield return new WaitForSeconds(1f);
		networkObject?.SendRPC(RPC_SERVER_PLAY_FAIL, RPCRecievers.Server);
		yield return new WaitForSeconds(1f);
		if (actionEnter.GetDriverController())
		{
			actionEnter.RequestExit(actionEnter.GetDriverController());
		}
	}

	/// <summary>
	/// Waits until the worm has finished rising, then counts 1 s scaled by speed: at gameSpeed 2 it
	/// stays up 0.5 s, at 5 the 2.5 cap gives 0.4 s.
	/// </summary>
	private IEnumerator HideWormAfterSeconds(WormBoppersArcadeWorm myWorm)
	{
		while (myWorm.IsPlayingAnimation() || !myWorm.IsUp())
		{
			yield return null;
		}
		float dt = 0f;
		float speed = Mathf.Min(gameSpeed, MaxHideWormGameSpeed);
		while (dt < TimeTillWormHides)
		{
			yield return null;
			dt += Time.deltaTime * speed;
		}
		if (myWorm)
		{
			// OwnerDown raises onFailedHit when a worm is showing, so an unhit worm ends the run.
			myWorm.OwnerDown();
		}
	}
}
