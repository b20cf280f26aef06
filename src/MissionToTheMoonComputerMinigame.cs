/*
 * Runs a timed computer minigame inside an enter/exit interaction. When the local player enters, a
 * UI prefab is loaded onto their gameplay canvas and started with minigameTimerSeconds and this
 * component. The result comes back through ClientCompleted or ClientFailed, which send the
 * player's network ID to the server. The server checks that the sender owns that player and that
 * the player is seated, ejects everyone, and broadcasts success or failure so every client plays
 * the matching clip and event. Success sets bCompleted, which then blocks further interaction and
 * makes any later failure broadcast do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

public class MissionToTheMoonComputerMinigame : HawkNetworkBehaviour
{
    /// <summary>
    /// Set by RegisterRPCs. The server ids carry a player network ID from a client, and the client
    /// ids are accepted only when the server sends them.
    /// </summary>
    byte RPC_SERVER_SUCCESS;
    byte RPC_SERVER_FAILED;

    byte RPC_CLIENT_SUCCESS;
    byte RPC_CLIENT_FAILED;

    [SerializeField]
    private AssetReference powerUIPrefab;
    [SerializeField]
    private ActionEnterExitInteract actionEnterExit;

    [SerializeField]
    private UnityEvent onComplete;
    [SerializeField]
    private UnityEvent onFailed;
    [SerializeField]
    private Transform forceVector;
    [SerializeField]
    private float forceWhenFailure = 10f;
    [SerializeField]
    private float minigameTimerSeconds = 5.0f;

    [SerializeField]
    private Animation animation;
    [SerializeField]
    private AnimationClip failedClip;
    [SerializeField]
    private AnimationClip successClip;

    /// <summary>
    /// Holds one UI per local player, and a null value marks a UI whose asset is still loading. It
    /// is created on first entry.
    /// </summary>
    private Dictionary<PlayerController, UIMoonComputerMinigame> powerUIInstances;

    /// <summary>
    /// Set on each client when the success RPC arrives. It stops further interaction and makes
    /// later failure RPCs return early.
    /// </summary>
    private bool bCompleted = false;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_SUCCESS = networkObject.RegisterRPC(ServerSuccess);
        RPC_SERVER_FAILED = networkObject.RegisterRPC(ServerFailed);

        RPC_CLIENT_SUCCESS = networkObject.RegisterRPC(ClientSuccess, validationMask: RPCValidateMask.Server);
        RPC_CLIENT_FAILED = networkObject.RegisterRPC(ClientFailed, validationMask: RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        actionEnterExit.onPlayerEntered += OnPlayerEntered;
        actionEnterExit.onPlayerExited += OnPlayerExited;
        // Adds IsAllowedToInteract as a gate that decides whether a player may use the
        // interaction.
        actionEnterExit.isAllowedToInteract.AddCallback(IsAllowedToInteract);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Hides and releases each loaded UI. Entries that are still null because loading has not
        // finished are skipped.
        if (powerUIInstances != null)
        {
            foreach (var kvp in powerUIInstances)
            {
                if (kvp.Value)
                {
                    kvp.Value.Hide();
                    Addressables.ReleaseInstance(kvp.Value.gameObject);
                }
            }
        }

        powerUIInstances = null;
    }

    private void OnPlayerEntered(PlayerController controller)
    {
        if (controller && controller.IsLocal())
        {
            if (powerUIPrefab != null && powerUIPrefab.RuntimeKeyIsValid())
            {
                if (powerUIInstances == null) powerUIInstances = new Dictionary<PlayerController, UIMoonComputerMinigame>();

                // A placeholder entry is reserved before the asynchronous load, so the callback
                // can tell whether the player is still inside. A second entry by the same player
                // does not start a second load.
                if (!powerUIInstances.ContainsKey(controller))
                {
                    powerUIInstances[controller] = null;

                    var playerUI = controller.GetPlayerControllerUI();
                    if (playerUI)
                    {
                        playerUI.CreateUIOnGameplayCanvas(powerUIPrefab, (x) =>
                        {
                            if (x)
                            {
                                var powerUI = x.GetComponent<UIMoonComputerMinigame>();
                                if (powerUI)
                                {
                                    // If the player exited while the UI was loading,
                                    // OnPlayerExited removed the key, so the new instance is
                                    // released instead of shown.
                                    if (powerUIInstances.ContainsKey(controller))
                                    {
                                        powerUI.ShowPower(minigameTimerSeconds, this);
                                        powerUIInstances[controller] = powerUI;
                                    }
                                    else Addressables.ReleaseInstance(x.gameObject);
                                }
                                else Addressables.ReleaseInstance(x.gameObject);
                            }
                        });

                    }
                }
            }
        }
        // Runs for any entering player, local or remote, so the seat is locked while someone is in
        // it.
        actionEnterExit.SetLocked(true);
    }

    private void OnPlayerExited(PlayerController controller)
    {
        if (controller && controller.IsLocal())
        {
            if (powerUIInstances == null) powerUIInstances = new Dictionary<PlayerController, UIMoonComputerMinigame>();

            // Removing the key also covers a load that is still in flight: its callback finds no
            // key and releases its instance.
            if (powerUIInstances.TryGetValue(controller, out UIMoonComputerMinigame powerUI) && powerUI)
            {
                powerUI.Hide();
                Addressables.ReleaseInstance(powerUI.gameObject);
            }
            powerUIInstances.Remove(controller);
        }
        // Unlocks the seat for any exiting player, local or remote.
        actionEnterExit.SetLocked(false);
    }

    /// <summary>
    /// Sends a local failure to the server as the player's network ID. It does nothing before the
    /// network object exists or when there is no player.
    /// </summary>
    internal void ClientFailed(PlayerController playerController)
    {
        if (networkObject == null) return;

        if (!playerController) return;

        networkObject.SendRPC(RPC_SERVER_FAILED, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
    }

    internal void ClientCompleted(PlayerController playerController)
    {
        if (networkObject == null) return;

        if (!playerController) return;

        networkObject.SendRPC(RPC_SERVER_SUCCESS, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
    }

    /// <summary>
    /// The server sends this to all clients. It plays the success clip only when both the animation
    /// and the clip are set.
    /// </summary>
    private void ClientSuccess(HawkNetReader reader, HawkRPCInfo info)
    {
        bCompleted = true;

        if (animation && successClip)
        {
            animation.Play(successClip.name);
        }

        onComplete?.Invoke();
    }

    private void ClientFailed(HawkNetReader reader, HawkRPCInfo info)
    {
        // A failure that arrives after success is ignored, so the success state and clip are kept.
        if (bCompleted) return;

        if (animation && failedClip)
        {
            animation.Play(failedClip.name);
        }

        onFailed?.Invoke();
    }

    IEnumerator FailRagdoll(PlayerCharacter playerCharacter)
    {
        // Waits one physics step, so the knockout and push run in a FixedUpdate after the exit
        // request.
        yield return new WaitForFixedUpdate();

        if (playerCharacter)
        {
            var ragdollController = playerCharacter.GetRagdollController();
            if (ragdollController)
            {
                ragdollController.Knockout();
            }

            var playerCharacterMovement = playerCharacter.GetPlayerCharacterMovement();
            if (playerCharacterMovement)
            {
                if (forceVector)
                {
                    // VelocityChange ignores mass, so with forceWhenFailure 10 the body gains 10
                    // units per second along forceVector's forward axis.
                    playerCharacterMovement.AddForceToBody(forceVector.forward * forceWhenFailure, ForceMode.VelocityChange);
                }
            }
        }
    }

    void ServerFailed(HawkNetReader reader, HawkRPCInfo info)
    {
        // Both server handlers read the ID written by ClientFailed or ClientCompleted. They drop
        // the request unless the sender owns that controller and the controller is inside the
        // vehicle.
        if (!networkObject.IsServer()) return;

        var playerController = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());

        if (!playerController || playerController.networkObject.GetOwner() != info.sender) return;

        if (actionEnterExit.GetVehicleInfo().IsPlayerInVehicle(playerController))
        {
            // Unlocks, ejects the player and then everyone else, starts the knockout, and
            // broadcasts failure. The seat is left unlocked, so it can be tried again.
            actionEnterExit.SetLocked(false);
            actionEnterExit.RequestExit(playerController);

            var playerCharacter = playerController.GetPlayerCharacter();
            if (playerCharacter)
            {
                StartCoroutine(FailRagdoll(playerCharacter));
            }
            actionEnterExit.EvacuateAll(false);

            networkObject.SendRPC(RPC_CLIENT_FAILED, RPCRecievers.All);
        }
    }

    void ServerSuccess(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!networkObject.IsServer()) return;

        var playerController = GameInstance.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());

        if (!playerController || playerController.networkObject.GetOwner() != info.sender) return;

        if (actionEnterExit.GetVehicleInfo().IsPlayerInVehicle(playerController))
        {
            // Ejects the same way as failure, but locks the seat again afterwards. On clients,
            // bCompleted keeps IsAllowedToInteract false.
            actionEnterExit.SetLocked(false);
            actionEnterExit.RequestExit(playerController);
            actionEnterExit.EvacuateAll(false);
            actionEnterExit.SetLocked(true);
            networkObject.SendRPC(RPC_CLIENT_SUCCESS, true, RPCRecievers.All);
        }
    }

    private bool IsAllowedToInteract(PlayerController controller)
    {
        // Interaction is refused while any clip is still playing, and for good after success.
        if (animation && animation.isPlaying) return false;
        return !bCompleted;
    }
}
