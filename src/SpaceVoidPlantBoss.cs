/*
 * Runs a networked plant boss that cycles between calm and angry phases while players stand in its
 * area, and kills players who move during an angry phase. The server makes every decision and
 * broadcasts mode, attack and sleep RPCs. Every peer, the server included, applies those RPCs to
 * its Animator and to the bossMode and bIsASleep fields. A larger simulate-area trigger turns the
 * animator on and off and starts or stops the server coroutine. ServerSleep ends the cycle, and
 * this class has no way to wake the boss again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

class SpaceVoidPlantBoss : HawkNetworkBehaviour {
	/// <summary>
	/// Sent as one byte in the set-mode RPC and cast back in ClientSetBossMode.
	/// </summary>
	private enum SpaceVoidPlantBossMode : byte {
		Calm = 0,
		Angry = 1
	}

	/// <summary>
	/// Bounds in seconds for Random.Range. By default a calm phase lasts 2 to 6 s and an angry
	/// phase lasts 1 to 6 s.
	/// </summary>
	[SerializeField] float calmModeSecondsMin = 2.0f;
	[SerializeField] float calmModeSecondsMax = 6.0f;
	[SerializeField] float angryModeSecondsMin = 1.0f;
	[SerializeField] float angryModeSecondsMax = 6.0f;

	/// <summary>
	/// Ids returned by RegisterRPC, so they are only valid after RegisterRPCs has run.
	/// </summary>
	byte RPC_CLIENT_SET_BOSSMODE;
	byte RPC_CLIENT_TRIGGER_SLEEP;
	byte RPC_CLIENT_ATTACK;

	[SerializeField] Animator animator;
	[SerializeField] WobblyPlayerCharacterTrigger playerAreaTrigger;
	[SerializeField] WobblyPlayerCharacterTrigger simulateAreaTrigger;
	[SerializeField] SpaceVoidPlantBossPlayerDeath playerDeathPrefab;

	/// <summary>
	/// Identifies an exit object that is shown on start and on disable, and hidden when the boss
	/// goes to sleep.
	/// </summary>
	[SerializeField] string hideExitOnceCompleteGuid = "e30e4f61-a04d-4b69-b786-6a4a561951d2";

	/// <summary>
	/// Non-null while the server loop runs; it also stops a second loop from being started.
	/// </summary>
	Coroutine serverSimulationCoroutine;

	/// <summary>
	/// Last mode received over RPC; the server reads it to skip sending a mode that is already set.
	/// </summary>
	SpaceVoidPlantBossMode bossMode;
	/// <summary>
	/// Mode the animation reports through its events, so it lags bossMode until the transition
	/// reaches its event; attacks wait on it.
	/// </summary>
	SpaceVoidPlantBossMode animationMode;

	/// <summary>
	/// Set only by the sleep RPC and never cleared here, so after sleeping the server loop is never
	/// started again.
	/// </summary>
	bool bIsASleep;

	protected override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
		RPC_CLIENT_SET_BOSSMODE = networkObject.RegisterRPC(ClientSetBossMode, RPCValidateMask.Server);
		RPC_CLIENT_TRIGGER_SLEEP = networkObject.RegisterRPC(ClientTriggerSleep, RPCValidateMask.Server);
		RPC_CLIENT_ATTACK = networkObject.RegisterRPC(ClientAttack, RPCValidateMask.Server);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject) {
		base.NetworkStart(networkObject);

		// The animator stays off until someone enters the simulate area;
		// keepAnimatorStateOnDisable keeps its state between toggles.
		animator.keepAnimatorStateOnDisable = true;
		animator.enabled = false;

		// The is {} pattern plus the truth check catches both a null result and a destroyed Unity
		// object.
		if (Guid.TryParse(hideExitOnceCompleteGuid, out var guid) && UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid) is {} exitObject && exitObject) {
			exitObject.gameObject.SetActive(true);
		}
	}

	protected override void NetworkPost(HawkNetworkObject networkObject) {
		base.NetworkPost(networkObject);

		// Players already inside before the handlers are attached raise no enter event, so the
		// first one is passed in by hand.
		if (simulateAreaTrigger.GetOverlappingPlayers().Count > 0) {
			OnFirstPlayerEnter_SimulateArea(simulateAreaTrigger.GetOverlappingPlayers()[0]);
		}
		simulateAreaTrigger.onFirstPlayerEnter += OnFirstPlayerEnter_SimulateArea;
		simulateAreaTrigger.onLastPlayerExit += OnLastPlayerExit_SimulateArea;
	}

	/// <summary>
	/// Reached through SpaceVoidPlantBossAnimation when the clip hits its angry event.
	/// </summary>
	internal void AnimationEvent_InAngryMode() {
		animationMode = SpaceVoidPlantBossMode.Angry;
	}

	internal void AnimationEvent_InCalmMode() {
		animationMode = SpaceVoidPlantBossMode.Calm;
	}

	void OnDisable() {
		// Unity stops coroutines on disable, so the handle is dropped to let the next enter event
		// start a fresh loop.
		serverSimulationCoroutine = null;

		// The manager may already be gone during teardown, so its existence is checked first.
		if (UnitySingleton<GUIDComponentManager>.InstanceExists) {
			if (Guid.TryParse(hideExitOnceCompleteGuid, out var guid) && UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid) is {} exitObject && exitObject) {
				exitObject.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Server loop: wait for players, stay angry for a random time while attacking anyone who
	/// moves, then stay calm for a random time, and repeat. Each wait yields one frame, so the
	/// attack check runs once per frame.
	/// </summary>
	IEnumerator ServerSimulation() {
		while (true) {
			// The idle check uses ContainsLocalPlayers, while the wait below uses ContainsPlayers.
			if (!playerAreaTrigger.ContainsLocalPlayers()) {
				if (bossMode != SpaceVoidPlantBossMode.Calm) {
					networkObject.SendRPC(RPC_CLIENT_SET_BOSSMODE, RPCRecievers.All, (byte)SpaceVoidPlantBossMode.Calm);
				}

				while (!playerAreaTrigger.ContainsPlayers()) {
					yield return null;
				}

				// Fixed 2-second pause after someone arrives, before the angry phase starts.
				yield return new WaitForSeconds(2);
			}

			// A value of 3.2 means the angry phase lasts until Time.time is 3.2 s past time.
			float changeSeconds = Random.Range(angryModeSecondsMin, angryModeSecondsMax);
			float time = Time.time;

			// To Angry
			if (bossMode != SpaceVoidPlantBossMode.Angry) {
				networkObject.SendRPC(RPC_CLIENT_SET_BOSSMODE, RPCRecievers.All, (byte)SpaceVoidPlantBossMode.Angry);
			}

			while (Time.time - time < changeSeconds) {
				yield return null;

				// The first 0.5 s of each angry phase, and any frame before the animation reports
				// Angry, are free of attacks.
				if (Time.time - time > 0.5f && animationMode == SpaceVoidPlantBossMode.Angry && playerDeathPrefab) {
					// Trigger Attack
					bool bTriggeredAnyPlayer = false;
					
					var overlappingPlayers = playerAreaTrigger.GetOverlappingPlayers();
					for (int index = overlappingPlayers.Count - 1; index >= 0; index--) {
						var overlappingPlayer = overlappingPlayers[index];
						if (overlappingPlayer && !overlappingPlayer.IsDead()) {
							// A player counts if it has no ragdoll controller, or if its ragdoll
							// is active.
							if (!overlappingPlayer.GetRagdollController() || overlappingPlayer.GetRagdollController().IsActiveRagdoll()) {
								if (overlappingPlayer.GetPlayerCharacterMovement() is { } playerMovement && playerMovement) {
									var lastInput = playerMovement.GetLastInput();
									// Only movement is punished: stick input over 0.5 on either
									// axis, or a jump. For example, 0.3 and 0.6 triggers, but 0.4
									// and 0.4 without a jump does not.
									if (Mathf.Abs(lastInput.horizontal) > 0.5f || Mathf.Abs(lastInput.vertical) > 0.5f || lastInput.bJump) {
										// Perform A Raycast To Align With World
										int worldMask = LayerMask.GetMask("World");
										// Looks for World-layer ground up to 2 units below the
										// body; a player with no ground in range is not attacked.
										if (Physics.Raycast(playerMovement.GetPlayerBody().transform.position, Vector3.down, out var hit, 2.0f, worldMask, QueryTriggerInteraction.Ignore)) {
											// Tilts the effect to the ground normal, then restores
											// the player's own yaw.
											var rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
											var euler = rotation.eulerAngles;
											euler.y = playerMovement.GetPlayerBody().transform.rotation.eulerAngles.y;
											rotation.eulerAngles = euler;
											if (HawkNetworkManager.DefaultInstance.InstantiateNetworkPrefab(playerDeathPrefab.gameObject, hit.point, rotation) is SpaceVoidPlantBossPlayerDeath playerDeath && playerDeath) {
												playerDeath.ServerTrigger(overlappingPlayer);
												
												bTriggeredAnyPlayer = true;
											}
										}
									}
								}
							}
						}
					}

					// One attack animation per frame, however many players were caught.
					if (bTriggeredAnyPlayer) {
						networkObject.SendRPC(RPC_CLIENT_ATTACK, RPCRecievers.All);
					}
				}
			}

			if (bossMode != SpaceVoidPlantBossMode.Calm) {
				networkObject.SendRPC(RPC_CLIENT_SET_BOSSMODE, RPCRecievers.All, (byte)SpaceVoidPlantBossMode.Calm);
			}

			changeSeconds = Random.Range(calmModeSecondsMin, calmModeSecondsMax);
			time = Time.time;
			while (Time.time - time < changeSeconds) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Runs on every peer. The server starts its loop only if none is running and the boss is
	/// awake.
	/// </summary>
	void OnFirstPlayerEnter_SimulateArea(PlayerCharacter playerCharacter) {
		animator.enabled = true;
		
		if (networkObject.IsServer() && serverSimulationCoroutine == null && !bIsASleep) {
			serverSimulationCoroutine = StartCoroutine(ServerSimulation());
		}
	}

	/// <summary>
	/// Stopping the loop here skips its own calm step, so calm is sent explicitly.
	/// </summary>
	void OnLastPlayerExit_SimulateArea(PlayerCharacter playerCharacter) {
		animator.enabled = false;
		
		if (networkObject.IsServer()) {
			if (serverSimulationCoroutine != null) {
				StopCoroutine(serverSimulationCoroutine);
				serverSimulationCoroutine = null;
			}
			if (bossMode != SpaceVoidPlantBossMode.Calm) {
				networkObject.SendRPC(RPC_CLIENT_SET_BOSSMODE, RPCRecievers.All, (byte)SpaceVoidPlantBossMode.Calm);
			}
		}
	}

	/// <summary>
	/// Clients return at once; the server stops the loop, calms the boss and broadcasts sleep.
	/// </summary>
	internal void ServerSleep() {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

		if (serverSimulationCoroutine != null) {
			StopCoroutine(serverSimulationCoroutine);
			serverSimulationCoroutine = null;
		}
		if (bossMode != SpaceVoidPlantBossMode.Calm) {
			networkObject.SendRPC(RPC_CLIENT_SET_BOSSMODE, RPCRecievers.All, (byte)SpaceVoidPlantBossMode.Calm);
		}
		
		// Uses the same send form with a true flag that SpaceVoidVineBarrier later clears with
		// ClearBuffered.
		networkObject.SendRPC(RPC_CLIENT_TRIGGER_SLEEP, true, RPCRecievers.All);
	}

	void ClientAttack(HawkNetReader reader, HawkRPCInfo info) {
		if (animator) {
			animator.SetTrigger("tAttack");
		}
	}

	void ClientTriggerSleep(HawkNetReader reader, HawkRPCInfo info) {
		bIsASleep = true;
		if (animator) {
			animator.SetTrigger("tSleep");
		}
		
		// Hide Exit Button
		if (Guid.TryParse(hideExitOnceCompleteGuid, out var guid) && UnitySingleton<GUIDComponentManager>.Instance.GetFirstGUIDComponent(guid) is {} exitObject && exitObject) {
			exitObject.gameObject.SetActive(false);
		}
	}

	void ClientSetBossMode(HawkNetReader reader, HawkRPCInfo info) {
		// Any byte other than 1 leaves the bAngry bool false below.
		bossMode = (SpaceVoidPlantBossMode)reader.ReadByte();
		if (animator) {
			animator.SetBool("bAngry", bossMode == SpaceVoidPlantBossMode.Angry);
			// Drops a pending attack trigger so it cannot fire after the mode has changed.
			animator.ResetTrigger("tAttack");
		}
	}
}
