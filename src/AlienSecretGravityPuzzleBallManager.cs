/*
 * Steps the players through a series of gravity puzzles, one level at a time. On the server each
 * puzzle's onCompleted raises the level and, after a one-second pause, broadcasts either the next
 * level or the final completed state. One RPC carries both cases, told apart by a leading bool.
 * Clients show only the puzzle for the current level, and the server also starts it. After the
 * last level every puzzle is hidden, and the turn-off and turn-on object sets swap.
 */
using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlienSecretGravityPuzzleBallManager : HawkNetworkBehaviour {
    byte RPC_CLIENT_SET_CURRENT_LEVEL;

    [SerializeField]
    GameObject[] turnOffOnceCompleted;

    [SerializeField]
    GameObject[] turnOnOnceCompleted;

    [SerializeField]
    AlienSecretGravityPuzzleBall[] gravityPuzzleBalls;

    int currentLevel = 0;

    protected override void RegisterRPCs(HawkNetworkObject networkObject) {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_CURRENT_LEVEL = networkObject.RegisterRPC(ClientSetCurrentLevel, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject) {
        base.NetworkStart(networkObject);

        if (gravityPuzzleBalls != null) {
            for (int i = 0; i < gravityPuzzleBalls.Length; ++i) {
                gravityPuzzleBalls[i].onCompleted += OnGravityPuzzleCompleted;
            }
        }
    }

    /// <summary>
    /// onCompleted fires only on the server, so this counter advances there; clients learn the
    /// level from the RPC.
    /// </summary>
    void OnGravityPuzzleCompleted(AlienSecretGravityPuzzleBall puzzleBall) {
        ++currentLevel;
        StartCoroutine(ServerNextLevel());
    }

    protected override void NetworkPost(HawkNetworkObject networkObject) {
        base.NetworkPost(networkObject);

        currentLevel = 0;
        ServerSetCurrentLevel(currentLevel);
    }

    /// <summary>
    /// The level is sent as a byte after a false flag, matching the read order in
    /// ClientSetCurrentLevel.
    /// </summary>
    void ServerSetCurrentLevel(int level) {
        if (networkObject == null || !networkObject.IsServer()) {
            return;
        }
        networkObject.SendRPC(RPC_CLIENT_SET_CURRENT_LEVEL, true, RPCRecievers.AllClients,
            false, (byte)level);
    }

    void ServerSetCompleted() {
        if (networkObject == null || !networkObject.IsServer()) {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_SET_CURRENT_LEVEL, true, RPCRecievers.AllClients,
            true);
    }

    void ClientSetCurrentLevel(HawkNetReader reader, HawkRPCInfo info) {
        bool bCompleted = reader.ReadBoolean();

        if (!bCompleted) {
            currentLevel = reader.ReadByte();
            if (gravityPuzzleBalls != null) {
                for (int i = 0; i < gravityPuzzleBalls.Length; ++i) {
                    // Only the current level's puzzle stays active, and disabling the others
                    // removes their balls; e.g. at level 1 of three, index 1 stays on while 0 and
                    // 2 turn off.
                    gravityPuzzleBalls[i].gameObject.SetActive(i == currentLevel);

                    if (gravityPuzzleBalls[i].gameObject.activeInHierarchy) {
                        // Only the server starts the puzzle, and only if it is really active in
                        // the hierarchy.
                        if (networkObject.IsServer()) {
                            gravityPuzzleBalls[i].ServerStartPuzzle();
                        }
                    }
                }
            }

            for (int i = 0; i < turnOffOnceCompleted.Length; ++i) {
                turnOffOnceCompleted[i].SetActive(true);
            }

            for (int i = 0; i < turnOnOnceCompleted.Length; ++i) {
                turnOnOnceCompleted[i].SetActive(false);
            }
            return;
        }

        if (gravityPuzzleBalls != null) {
            for (int i = 0; i < gravityPuzzleBalls.Length; ++i) {
                gravityPuzzleBalls[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < turnOffOnceCompleted.Length; ++i) {
            turnOffOnceCompleted[i].SetActive(false);
        }

        for (int i = 0; i < turnOnOnceCompleted.Length; ++i) {
            turnOnOnceCompleted[i].SetActive(true);
        }
    }
	
    /// <summary>
    /// With three puzzles, finishing the third leaves currentLevel at 3, which is not below 3, so
    /// the completed state is sent instead of a level.
    /// </summary>
    IEnumerator ServerNextLevel() {
        yield return new WaitForSeconds(1f);
        if (currentLevel >= gravityPuzzleBalls.Length) {
            ServerSetCompleted();
            yield break;
        }
        ServerSetCurrentLevel(currentLevel);
    }


}
