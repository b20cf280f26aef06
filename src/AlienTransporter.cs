/*
 * Runs a networked alien teleporter. Players entering the interact volume have input and respawn
 * locked on their own machine, and the server starts at most one teleport sequence at a time. The
 * server plays the beam effect on all clients and waits timeTillTeleport. It then destroys the
 * character of each player in the interact's vehicle and tells each player's owner to start
 * teleporting. The owning client plays a short pause or a first-time dialog, unlocks input,
 * requests the transition door and reports back. Until every awaiting player reports back or is
 * destroyed, the server keeps the chunk loaded.
 */
using FMODUnity;
using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlienTransporter : HawkNetworkSubBehaviour
{
    [SerializeField]
    private TransitionDoor transitionDoor;

    [SerializeField]
    private BaseParticle beamParticle;

    [SerializeField]
    private ActionEnterExitInteract transporterInteract;

    [SerializeField]
    private MissionCommonComponentRequirements interactRequirements;

    [SerializeField]
    private float timeTillTeleport = 6.0f;

    [SerializeField]
    private MissionDialogScriptableObject dialog;

    [SerializeField]
    private MissionCommonComponentRequirements dialogRequirements;

    [SerializeField]
    private MissionCommonVarSetter postDialogVar;

    /// <summary>
    /// RPC ids are assigned in RegisterRPCs, and the two client RPCs are accepted only from the
    /// server.
    /// </summary>
    private byte RPC_CLIENT_PLAY_BEAM_FX;
    private byte RPC_CLIENT_START_TELEPORT;
    private byte RPC_SERVER_FINISH_TELEPORT;

    /// <summary>
    /// Local players whose gameplay input and respawn this component disabled. TeleportCutscene or
    /// OnDestroy releases them.
    /// </summary>
    private HashSet<PlayerController> localInputLockedPlayers;
    /// <summary>
    /// Server-side set of players whose characters were destroyed and who have not finished
    /// teleporting. While it is non-empty, the chunk lock is held.
    /// </summary>
    private HashSet<PlayerController> awaitingTeleportControllers;

    /// <summary>
    /// Non-null while the server sequence runs, so further entries during the wait do not start a
    /// second sequence.
    /// </summary>
    private Coroutine teleportSequenceCoroutine;
    private WorldKeepChunkLoadedLock chunkLock;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_PLAY_BEAM_FX = networkObject.RegisterRPC(ClientPlayBeamFX, RPCValidateMask.Server);
        RPC_CLIENT_START_TELEPORT = networkObject.RegisterRPC(ClientStartTeleport, RPCValidateMask.Server);
        RPC_SERVER_FINISH_TELEPORT = networkObject.RegisterRPC(ServerFinishTeleport);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        transporterInteract.isAllowedToInteract.AddCallback(IsAllowedToInteract);
        transporterInteract.onPlayerEntered += OnPlayerEntered;
    }

    private void OnDestroy()
    {
        if (transporterInteract)
        {
            transporterInteract.isAllowedToInteract.RemoveCallback(IsAllowedToInteract);
            transporterInteract.onPlayerEntered -= OnPlayerEntered;
            transporterInteract = null;
        }
        // Restores input and respawn for any local player still locked, so destroying the
        // teleporter mid-sequence does not leave them stuck.
        if (localInputLockedPlayers != null)
        {
            foreach (var player in localInputLockedPlayers)
            {
                if (player)
                {
                    player.GetPlayerControllerInputManager().EnableGameplayInput(this);
                    player.SetAllowedToRespawnLocal(this);
                }
            }
        }
    }

    private void OnPlayerEntered(PlayerController controller)
    {
        if (!controller)
            return;

        if (networkObject == null)
            return;

        // Input and respawn are disabled with this component passed as the source, and are
        // re-enabled later with the same source. HashSet.Add returning false means a player
        // entering twice is locked only once.
        if (controller.IsLocal())
        {
            localInputLockedPlayers ??= new HashSet<PlayerController>();
            if (localInputLockedPlayers.Add(controller))
            {
                controller.GetPlayerControllerInputManager().DisableGameplayInput(this);
                controller.SetAllowedToRespawnLocal(this, false);
            }
        }

        if (networkObject.IsServer())
        {
            teleportSequenceCoroutine ??= StartCoroutine(ServerStartTeleportSequence());
        }
    }

    private IEnumerator ServerStartTeleportSequence()
    {
        if (!networkObject.IsServer()) yield break;

        networkObject.SendRPC(RPC_CLIENT_PLAY_BEAM_FX, RPCRecievers.All);

        // Players entering during this wait share the running sequence. The vehicle is read only
        // after the wait, so whoever is aboard at that moment is teleported.
        yield return new WaitForSeconds(timeTillTeleport);

        VehicleInfo vehicleInfo = transporterInteract.GetVehicleInfo();
        if (vehicleInfo != null)
        {
            // Occupants are snapshotted with ToArray before the loop starts destroying their
            // characters.
            PlayerControllerMessage[] controllers = vehicleInfo.GetControllersInVehicle().ToArray();

            awaitingTeleportControllers ??= new HashSet<PlayerController>();
            foreach (PlayerControllerMessage controllerMessage in controllers)
            {
                PlayerController controller = (PlayerController)controllerMessage;
                if (!controller) continue;

                var cachedController = controller;

                controller.ServerDestoryPlayerCharacter(false, false);

                //We want to wait till the client has hopefully processed the teleport before sending RPC_CLIENT_START_TELEPORT to the target controller's owner
                StartCoroutine(WaitThenSendStartTeleport());

                // Add returns false for a player already awaiting, so the destroy callback is
                // registered at most once per player.
                if (awaitingTeleportControllers.Add(controller))
                {
                    controller.onDestroy.AddCallback(OnControllerDestroyed);
                    //Keep chunks loaded while waiting
                    CheckKeepChunkAlive();
                }


                IEnumerator WaitThenSendStartTeleport()
                {
                    yield return new WaitForSeconds(0.2f);

                    if (cachedController)
                    {
                        networkObject.SendRPC(RPC_CLIENT_START_TELEPORT, cachedController.networkObject.GetOwner(), cachedController.networkObject.GetNetworkID());
                    }
                }
            }
        }

        // Clearing the handle lets the next player entry start a new sequence.
        teleportSequenceCoroutine = null;
    }

    /// <summary>
    /// Server only. Adds a WorldKeepChunkLoadedLock when any player is awaiting, and destroys it
    /// once the set is empty.
    /// </summary>
    private void CheckKeepChunkAlive()
    {
        if (networkObject == null || !networkObject.IsServer())
            return;

        if (awaitingTeleportControllers.Count > 0)
        {
            if (!chunkLock)
                chunkLock = gameObject.AddComponent<WorldKeepChunkLoadedLock>();
        }
        else
        {
            if (chunkLock)
            {
                Destroy(chunkLock);
                chunkLock = null;
            }
        }
    }

    private void OnControllerDestroyed(HawkNetworkBehaviour networkBehaviour)
    {
        awaitingTeleportControllers.Remove(networkBehaviour as PlayerController);
        CheckKeepChunkAlive();
    }

    /// <summary>
    /// Runs on the owning client after ClientStartTeleport. When dialogRequirements are met, the
    /// dialog cutscene plays to completion and postDialogVar is applied; otherwise a fixed 0.3 s
    /// pause follows. The finish RPC is sent 5 s after the door request, so the server's chunk lock
    /// lasts at least that long.
    /// </summary>
    private IEnumerator TeleportCutscene(PlayerController controller)
    {
        if (controller.GetPlayerCharacter())
        {
            controller.GetPlayerCharacter().gameObject.SetActive(false);
        }

        //Play dialog for players the first time they use this teleporter
        if (dialogRequirements.IsRequirementsMet())
        {
            yield return UnitySingleton<WorldMissionManager>.Instance.PlaySimpleCutscene(this, new List<PlayerController>() { controller }, null, dialog);
            postDialogVar.Apply(true);
        }
        else
        {
            yield return new WaitForSeconds(0.3f);
        }

        // The controller may be gone after the wait, in which case unlocking, the door request and
        // the finish RPC are all skipped.
        if (controller)
        {
            controller.GetPlayerControllerInputManager().EnableGameplayInput(this);
            if (localInputLockedPlayers != null)
                localInputLockedPlayers.Remove(controller);
            
            controller.SetAllowedToRespawnLocal(this);

            if (transitionDoor)
                transitionDoor.RequestEnter(controller);

            yield return new WaitForSeconds(5.0f);

            if (controller)
                networkObject.SendRPC(RPC_SERVER_FINISH_TELEPORT, RPCRecievers.Server, controller.networkObject.GetNetworkID());
        }
    }

    private void ClientStartTeleport(HawkNetReader reader, HawkRPCInfo info)
    {
        // The payload is the player's network ID, and only a client where that player is local
        // starts the cutscene.
        var playerController = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (playerController && playerController.IsLocal())
        {
            StartCoroutine(TeleportCutscene(playerController));
        }
    }

    private void ClientPlayBeamFX(HawkNetReader reader, HawkRPCInfo info)
    {
        if (beamParticle)
        {
            beamParticle.Play();
        }
    }

    private void ServerFinishTeleport(HawkNetReader reader, HawkRPCInfo info)
    {
        var playerController = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (playerController)
        {
            awaitingTeleportControllers.Remove(playerController);
            CheckKeepChunkAlive();
        }
    }

    /// <summary>
    /// Remote players always pass, so on each machine only the local player is checked against
    /// interactRequirements.
    /// </summary>
    private bool IsAllowedToInteract(PlayerController controller)
    {
        return !controller.IsLocal() || interactRequirements.IsRequirementsMet();
    }
}
