/*
 * Runs one round of a ball-delivery puzzle in which each configured ball is spawned at its spawn
 * point and must reach its own win zone. AlienSecretGravityPuzzleBallData holds one ball's
 * settings and live instance, spawns it asynchronously and reports completion through onComplete.
 * AlienSecretGravityPuzzleBall owns the array of these and starts them with ServerStartPuzzle. On
 * the server it turns completions into RPCs that play effects on every peer, and once all balls
 * are complete it sends a completion RPC that plays a sound and raises onCompleted. A ball
 * touching any death zone plays a death effect and resets every ball, so all must be delivered
 * again.
 */
using FMODUnity;
using HawkNetworking;
using System;
using UnityEngine;

/// <summary>
/// Per-ball state: bSpawned says whether a ball is wanted, bIsSpawning whether an asynchronous
/// spawn is pending, and ballInstance holds the ball now in play.
/// </summary>
[Serializable]
class AlienSecretGravityPuzzleBallData {
    [SerializeField]
    private UnityEngine.AddressableAssets.AssetReference ballPrefab;

    [SerializeField]
    private Transform ballSpawnTransform;

    [SerializeField]
    private ColliderTriggerEvent winZone;

    [SerializeField]
    private BaseParticle destroyFXPrefab;

    [SerializeField]
    private BaseParticle completeFXPrefab;

    bool bCompleted = false;
    bool bSetup = false;

    HawkNetworkBehaviour ballInstance;
    bool bSpawned = false;
    bool bIsSpawning = false;

    public event Action<AlienSecretGravityPuzzleBallData> onComplete;

    /// <summary>
    /// Registers the win-zone listener on the first respawn and only once, so repeated respawns
    /// don't stack listeners.
    /// </summary>
    void Setup() {
        if (bSetup) {
            return;
        }
        bSetup = true;
        winZone.onTriggerEnter.AddListener(OnWinZoneTriggerEnter);
    }

    void OnWinZoneTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
        HawkNetworkBehaviour networkBehaviour = collider.GetComponentInParent<HawkNetworkBehaviour>();
        // Only this entry's own active ball counts; other balls or objects entering the zone are
        // ignored.
        if (!networkBehaviour || ballInstance != networkBehaviour || !networkBehaviour.gameObject.activeInHierarchy) {
            return;
        }
        bCompleted = true;
        // onComplete runs before the ball is destroyed, so handlers can still read its position
        // through GetBallPosition.
        onComplete?.Invoke(this);
        DestoryBall(true);
    }

    public bool EnteredDeathZone(HawkNetworkBehaviour checkingInstance) {
        return ballInstance && ballInstance == checkingInstance && ballInstance.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Drops any current ball, then requests a new one. If a spawn is already pending, no second
    /// one starts, and the pending result is kept because bSpawned is set true again. If
    /// DestoryBall runs before the spawn finishes, bSpawned is false and the new ball is destroyed
    /// on arrival.
    /// </summary>
    public void RespawnBall(bool bVanish) {
        bCompleted = false;
        DestoryBall(bVanish);
        Setup();

        bSpawned = true;
        if (!bIsSpawning) {
            if (ballSpawnTransform) {

                bIsSpawning = true;
                NetworkPrefab.SpawnNetworkPrefab(
                    ballPrefab,
                    x => {
                    bIsSpawning = false;
                    if (!x) {
                        return;
                    }

                    if (!bSpawned) {
                        x.networkObject.Destroy();
                        return;
                    }

                    // Removes any ball stored in the meantime before keeping the new one, so one
                    // entry never holds two balls.
                    DestoryBall(false);
                    ballInstance = x;
                },
                    ballSpawnTransform.position,
                    ballSpawnTransform.rotation);
            }
        }
    }

    /// <summary>
    /// Clearing bSpawned here also cancels a pending spawn. With bVanish the ball vanishes;
    /// otherwise it is hidden at once and its network object destroyed.
    /// </summary>
    public void DestoryBall(bool bVanish) {
        bSpawned = false;
        if (ballInstance) {
            if (bVanish) {
                VanishComponent.VanishAndDestroy(ballInstance.gameObject);
            } else {
                ballInstance.gameObject.SetActive(false);
                ballInstance.networkObject.Destroy();
            }
            ballInstance = null;
        }
    }

    internal void PlayDeathFX_Internal(Vector3 position) {
        if (destroyFXPrefab) {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(destroyFXPrefab, position, Quaternion.identity);
        }
    }

    internal void PlayCompleteFX_Internal(Vector3 position) {
        if (completeFXPrefab) {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(completeFXPrefab, position, Quaternion.identity);
        }
    }

    public bool IsComplete() {
        return bCompleted;
    }

    /// <summary>
    /// Returns Vector3.zero when no ball exists.
    /// </summary>
    internal Vector3 GetBallPosition() {
        if (!ballInstance) {
            return Vector3.zero;
        }
        return ballInstance.transform.position;
    }
}

public class AlienSecretGravityPuzzleBall : HawkNetworkBehaviour {
    byte RPC_CLIENT_COMPLETED;
    byte RPC_CLIENT_PLAY_DEATH_FX;
    byte RPC_CLIENT_PLAY_COMPLETE_FX;

    [SerializeField]
    AlienSecretGravityPuzzleBallData[] ballDatas;

    [SerializeField]
    ColliderTriggerEvent[] deathZones;

    [SerializeField, EventRef]
    string completeOneshot;

    [SerializeField]
    SoundRoomData soundRoomData;

    [SerializeField]
    Transform completeSoundOverride;

    public event Action<AlienSecretGravityPuzzleBall> onCompleted;

    protected override void RegisterRPCs(HawkNetworkObject networkObject) {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_COMPLETED = networkObject.RegisterRPC(ClientCompleted, RPCValidateMask.Server);
        RPC_CLIENT_PLAY_DEATH_FX = networkObject.RegisterRPC(ClientPlayDeathFX, RPCValidateMask.Server);
        RPC_CLIENT_PLAY_COMPLETE_FX = networkObject.RegisterRPC(ClientPlayCompleteFX, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject) {
        base.NetworkStart(networkObject);

        if (deathZones != null) {
            foreach (var deathZone in deathZones) {
                deathZone.onTriggerEnter.AddListener(OnDeathZoneTriggerEnter);
            }
        }

        if (ballDatas != null) {
            foreach (AlienSecretGravityPuzzleBallData ballData in ballDatas) {
                ballData.onComplete += OnBallCompleted;
            }
        }
    }

    public void ServerStartPuzzle() {
        if (ballDatas != null) {
            foreach (AlienSecretGravityPuzzleBallData ballData in ballDatas) {
                ballData.RespawnBall(true);
            }
        }
    }

    /// <summary>
    /// Runs only on the server. Each completed ball plays its effect on all peers, but the puzzle
    /// completes only when IsComplete is true for every entry; e.g. with three balls the first two
    /// deliveries return early, and the third sends the completed RPC and raises onCompleted.
    /// </summary>
    private void OnBallCompleted(AlienSecretGravityPuzzleBallData data) {
        if (networkObject == null || !networkObject.IsServer()) {
            return;
        }

        Vector3 ballPosition = data.GetBallPosition();
        // The index travels as a byte, and the receiving handler checks it against
        // ballDatas.Length.
        byte index = (byte)Array.IndexOf(ballDatas, data);
        networkObject.SendRPC(RPC_CLIENT_PLAY_COMPLETE_FX, RPCRecievers.All, index, ballPosition);


        if (ballDatas != null) {
            foreach (AlienSecretGravityPuzzleBallData ballData in ballDatas) {
                if (!ballData.IsComplete()) {
                    return;
                }
            }
        }

        networkObject.SendRPC(RPC_CLIENT_COMPLETED, RPCRecievers.All);
        onCompleted?.Invoke(this);
    }

    /// <summary>
    /// Disabling the puzzle, as the level manager does for inactive levels, removes every ball at
    /// once.
    /// </summary>
    void OnDisable() {
        foreach (AlienSecretGravityPuzzleBallData data in ballDatas) {
            data.DestoryBall(false);
        }
    }

    /// <summary>
    /// Each ball found in the zone first sends its death effect at its current position, before
    /// RespawnBall destroys it, and is then respawned without vanishing.
    /// </summary>
    void OnDeathZoneTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
        HawkNetworkBehaviour networkBehaviour = collider.GetComponentInParent<HawkNetworkBehaviour>();
        if (!networkBehaviour || !networkBehaviour.gameObject.activeInHierarchy) {
            return;
        }

        bool bBallEnteredDeathZone = false;
        for (int i = 0; i < ballDatas.Length; ++i) {
            if (ballDatas[i].EnteredDeathZone(networkBehaviour)) {
                byte index = (byte)i;
                if (index >= 0) {
                    networkObject.SendRPC(RPC_CLIENT_PLAY_DEATH_FX, RPCRecievers.All, index, ballDatas[i].GetBallPosition());
                }
                bBallEnteredDeathZone = true;
                ballDatas[i].RespawnBall(false);
            }
        }

        // Any death resets the whole round: every ball, completed ones included, is cleared and
        // respawned, so all must be delivered again. The ball respawned above keeps its pending
        // spawn, since RespawnBall doesn't start a second one.
        if (bBallEnteredDeathZone && gameObject.activeInHierarchy) {
            foreach (AlienSecretGravityPuzzleBallData ballData in ballDatas) {
                ballData.RespawnBall(true);
            }
        }
    }

    private void ClientPlayCompleteFX(HawkNetReader reader, HawkRPCInfo info) {
        byte index = reader.ReadByte();
        if (index < 0 || index >= ballDatas.Length) {
            return;
        }
        ballDatas[index].PlayCompleteFX_Internal(reader.ReadVector3());
    }

    private void ClientPlayDeathFX(HawkNetReader reader, HawkRPCInfo info) {
        byte index = reader.ReadByte();
        if (index < 0 || index >= ballDatas.Length) {
            return;
        }
        ballDatas[index].PlayDeathFX_Internal(reader.ReadVector3());
    }

    /// <summary>
    /// Plays at completeSoundOverride, falling back to this transform, which is then stored in that
    /// field for later calls.
    /// </summary>
    private void ClientCompleted(HawkNetReader reader, HawkRPCInfo info) {
        if (!string.IsNullOrEmpty(completeOneshot)) {
            if (!completeSoundOverride) {
                completeSoundOverride = transform;
            }
            WobblySoundRoomManager.PlayOneShot(soundRoomData, completeOneshot, completeSoundOverride.position);
        }
    }
}
