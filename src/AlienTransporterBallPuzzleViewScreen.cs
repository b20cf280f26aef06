/*
 * Decides on the server when a ball puzzle is complete: every listed light node's activation must
 * match its required state. NetworkStart subscribes only on the server to each node's activation
 * changes. On completion every child ball puzzle is locked, and players in the area who belong to
 * the linked sliding puzzle are respawned at the spawn points. After one second an RPC plays the
 * completion sound on every peer and the key holder's reveal starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using HawkNetworking;

/// <summary>
/// One watched light node and the state it must be in; since every entry must match, an unticked
/// entry requires its node to be off.
/// </summary>
[Serializable]
class AlienTransporterBallPuzzleViewScreenData {
	public AlienTransporterBallPuzzleBallLightActivate activate;
    [Tooltip("Ticking this will make it so you have to activate this node for the puzzle to complete")]
    public bool bCompleteState;
}

public class AlienTransporterBallPuzzleViewScreen : HawkNetworkSubBehaviour {
	private byte RPC_CLIENT_COMPLETE;

	[SerializeField]
	private AlienTransporterBallPuzzleViewScreenData[] screenDatas;
	[SerializeField]
	private PlayerControllersRadius controllersRadius;
	[SerializeField]
	private AlienTransporterBallPuzzleKeyHolder keyHolder;
	[SerializeField]
	private AlienTransporterBallSelectorPuzzleSliding puzzleSliding;
	[SerializeField]
	private SpacePlayerCharacterSpawnPoint[] spawnPoints;
	[SerializeField]
	private WobblyPlayerCharacterTrigger area;
	[SerializeField]
	[FMODUnity.EventRef]
	private string completeSound = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_PuzzleComplete";
	[SerializeField]
	private Transform completeSoundOverride;

	public override void RegisterRPCs(HawkNetworkObject networkObject) {
		base.RegisterRPCs(networkObject);
        RPC_CLIENT_COMPLETE = networkObject.RegisterRPC(ClientComplete, RPCValidateMask.NONE);
	}

	public override void NetworkStart(HawkNetworkObject networkObject) {
		base.NetworkStart(networkObject);
		if (networkObject.IsServer()) {
			for (int i = 0; i < screenDatas.Length; ++i) {
				AlienTransporterBallPuzzleViewScreenData screenData = screenDatas[i];
				screenData.activate.onServerActivateChanged += OnNodeActivatedChanged;
			}
		}
	}

	private void OnNodeActivatedChanged(AlienTransporterBallPuzzleBallLightActivate activate) {
		if (networkObject == null || !networkObject.IsServer()) {
			return;
		}

		// Checked on every change, so if the nodes leave the complete pattern and return to it,
		// the locks, respawns and delayed completion run again.
		if (IsComplete()) {
			AlienTransporterBallPuzzle[] puzzles = GetComponentsInChildren<AlienTransporterBallPuzzle>();
			foreach (AlienTransporterBallPuzzle puzzle in puzzles) {
				puzzle.ServerSetBallLocked(true);
			}

			if (area) {
				if (spawnPoints.Length > 0) {
					BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
					List<PlayerCharacter> characters = area.GetOverlappingPlayers();
					// Spawn points are handed out by list index modulo their count, so with three
					// points the players at indices 0, 3 and 6 share the first point.
					for (int i = characters.Count - 1; i >= 0; --i) {
						PlayerCharacter character = characters[i];
						// Only players the sliding puzzle reports as its own controllers are
						// moved; anyone else in the area stays where they are.
						if (character && puzzleSliding.IsControllerOnThisPuzzle(character.GetPlayerController())) {
							gamemode.RespawnPlayerCharacter(character.GetPlayerController(), spawnPoints[i % spawnPoints.Length]);
						}
					}
				}
			}

			StartCoroutine(ServerCompleteDelayed());
		}
	}

	private void ClientComplete(HawkNetReader reader, HawkRPCInfo info) {
        // Falls back to this transform and keeps it, so the sound plays here when no override
        // position is set.
        if (!completeSoundOverride) {
			completeSoundOverride = transform;
		}

        if (!string.IsNullOrEmpty(completeSound)) {
			FMODUnity.RuntimeManager.PlayOneShot(completeSound, completeSoundOverride.position);
		}
	}

	/// <summary>
	/// An empty screenDatas array counts as complete, since no entry can fail the match.
	/// </summary>
	private bool IsComplete() {
        foreach (AlienTransporterBallPuzzleViewScreenData screenData in screenDatas) {
            if (screenData.activate.IsActivated() != screenData.bCompleteState) {
				return false;
			}
		}

        return true;
	}

    private IEnumerator ServerCompleteDelayed() {
        // The one-second wait comes before both the RPC and the key reveal, so the sound and the
        // key follow the locking and the respawns.
        yield return new WaitForSeconds(1.0f);
        networkObject.SendRPC(RPC_CLIENT_COMPLETE);

        if (keyHolder) {
            keyHolder.ServerSpawnKey();
		}
	}
}
