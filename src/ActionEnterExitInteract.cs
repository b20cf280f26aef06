/*
 * Keeps the set of player controllers seated here the same on every peer. Interact turns into an
 * enter or exit request sent to the server, which checks lock, ownership, seat count and the base
 * interaction rules, then broadcasts ClientEntered or ClientExited to all peers; only those
 * handlers change vehicleInfo. When an occupant's controller or character is destroyed,
 * RemovePlayer drops it on that peer, clears the interactor's entered action and raises
 * onPlayerExited. The send calls use the RPC ids that RegisterRPCs stores.
 */
using System;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// A seat or vehicle players get into and out of. Interact enters a player who is outside (while
/// unlocked, allowed and a seat is free) and lets one who is inside out (while unlocked); the server
/// decides and every peer hears onPlayerEntered / onPlayerExited. The first player in drives.
/// </summary>
public class ActionEnterExitInteract : ActionInteract
{
    public event Action<PlayerController> onPlayerEntered;
    public event Action<PlayerController> onPlayerExited;

    /// <summary>
    /// ServerRequestEnter refuses once the occupant count reaches this.
    /// </summary>
    [SerializeField] private int seats = 1;

    private byte RPC_SERVER_REQUEST_ENTER;
    private byte RPC_SERVER_REQUEST_EXIT;
    private byte RPC_CLIENT_ENTERED;
    private byte RPC_CLIENT_EXITED;

    private VehicleInfo vehicleInfo = new VehicleInfo();
    private bool bLocked;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_REQUEST_ENTER = networkObject.RegisterRPC(ServerRequestEnter);
        RPC_SERVER_REQUEST_EXIT = networkObject.RegisterRPC(ServerRequestExit);
        // The two client RPCs are registered with RPCValidateMask.Server.
        RPC_CLIENT_ENTERED = networkObject.RegisterRPC(ClientEntered, RPCValidateMask.Server);
        RPC_CLIENT_EXITED = networkObject.RegisterRPC(ClientExited, RPCValidateMask.Server);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Unsubscribes from every occupant so their later destruction does not call into this
        // object; the (object) cast also reaches controllers Unity has already destroyed.
        foreach (var controller in vehicleInfo.GetControllers())
        {
            if ((object)controller != null)
            {
                controller.onDestroy.RemoveCallback(OnControllerDestroyed);
                controller.onPlayerDestroyed -= OnPlayerCharacterDestroyed;
            }
        }
    }

    public override bool IsAllowedToInteract(PlayerController playerController)
    {
        // An occupant may interact, to get out, whenever this component is active and enabled; the
        // base checks apply only to entering.
        if (vehicleInfo.IsPlayerInVehicle(playerController))
            return isActiveAndEnabled;
        return base.IsAllowedToInteract(playerController);
    }

    protected override void OnInteract(PlayerController playerController)
    {
        if (vehicleInfo.IsPlayerInVehicle(playerController))
            RequestExit(playerController);
        else
            networkObject?.SendRPC(RPC_SERVER_REQUEST_ENTER, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
    }

    public void RequestExit(PlayerController playerController)
    {
        if (networkObject != null && playerController && playerController.networkObject != null)
            networkObject.SendRPC(RPC_SERVER_REQUEST_EXIT, RPCRecievers.Server, playerController.networkObject.GetNetworkID());
    }

    /// <summary>
    /// Locked, nobody gets in or out but by EvacuatePlayer(pc, true). Set on each peer.
    /// </summary>
    public void SetLocked(bool locked)
    {
        bLocked = locked;
    }

    /// <summary>
    /// Server: lets every player out unless locked; with bEvacuateInvalidPlayers the seats of
    /// controllers that are gone are freed too.
    /// </summary>
    public void EvacuateAll(bool bEvacuateInvalidPlayers)
    {
        if (bLocked || networkObject == null || !networkObject.IsServer())
            return;

        // The loop runs over a copy because vehicleInfo.Remove below changes the list.
        foreach (var controller in new List<PlayerController>(vehicleInfo.GetControllers()))
        {
            // Live occupants leave through the broadcast; destroyed ones are dropped from this
            // peer's list only, with no events.
            if (controller)
                ServerExit(controller);
            else if (bEvacuateInvalidPlayers)
                vehicleInfo.Remove(controller);
        }
    }

    /// <summary>
    /// Server: lets the player out, even when locked if bForce.
    /// </summary>
    public void EvacuatePlayer(PlayerController playerController, bool bForce)
    {
        if ((bLocked && !bForce) || networkObject == null || !networkObject.IsServer())
            return;

        if (vehicleInfo.IsPlayerInVehicle(playerController))
            ServerExit(playerController);
    }

    public VehicleInfo GetVehicleInfo()
    {
        return vehicleInfo;
    }

    public PlayerController GetDriverController()
    {
        return vehicleInfo.GetDriverController();
    }

    public int GetControllersInVehicleCount()
    {
        return vehicleInfo.GetCount();
    }

    private void ServerRequestEnter(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        // Unknown controllers, controllers the sender does not own, and all requests while locked
        // are ignored.
        if (!controller || controller.networkObject.GetOwner() != info.sender || bLocked)
            return;

        // The base rule is called directly, which skips the occupant branch of the override.
        if (vehicleInfo.IsPlayerInVehicle(controller) || vehicleInfo.GetCount() >= seats || !base.IsAllowedToInteract(controller))
            return;

        // The server's own list changes only when it receives this broadcast.
        networkObject.SendRPC(RPC_CLIENT_ENTERED, RPCRecievers.All, controller.networkObject.GetNetworkID());
    }

    private void ServerRequestExit(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        if (controller && !bLocked && vehicleInfo.IsPlayerInVehicle(controller))
            ServerExit(controller);
    }

    private void ServerExit(PlayerController playerController)
    {
        networkObject.SendRPC(RPC_CLIENT_EXITED, RPCRecievers.All, playerController.networkObject.GetNetworkID());
    }

    private void ClientEntered(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        // A duplicate entry is ignored, so repeated broadcasts never subscribe twice.
        if (!controller || vehicleInfo.IsPlayerInVehicle(controller))
            return;

        vehicleInfo.Add(controller);
        controller.onDestroy.AddCallback(OnControllerDestroyed);
        controller.onPlayerDestroyed += OnPlayerCharacterDestroyed;
        var interactor = controller.GetPlayerControllerInteractor();
        if (interactor)
            interactor.SetEnteredAction(this);
        onPlayerEntered?.Invoke(controller);
    }

    private void ClientExited(HawkNetReader reader, HawkRPCInfo info)
    {
        var controller = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<PlayerController>(reader.ReadUInt32());
        if (controller)
            RemovePlayer(controller);
    }

    private void OnControllerDestroyed(HawkNetworkBehaviour networkBehaviour)
    {
        RemovePlayer(networkBehaviour as PlayerController);
    }

    // A rider whose character is gone (beamed off, killed) leaves the seat.
    private void OnPlayerCharacterDestroyed(PlayerController playerController, PlayerCharacter playerCharacter)
    {
        RemovePlayer(playerController);
    }

    private void RemovePlayer(PlayerController playerController)
    {
        // Several paths lead here (exit RPC, controller destroyed, character destroyed); the
        // Remove result makes every call after the first do nothing.
        if (!vehicleInfo.Remove(playerController))
            return;

        playerController.onDestroy.RemoveCallback(OnControllerDestroyed);
        playerController.onPlayerDestroyed -= OnPlayerCharacterDestroyed;
        // The controller may already be destroyed when called from OnControllerDestroyed, hence
        // the check; the entered action is cleared only if it still points here.
        var interactor = playerController ? playerController.GetPlayerControllerInteractor() : null;
        if (interactor && interactor.GetEnteredAction() == this)
            interactor.SetEnteredAction(null);
        onPlayerExited?.Invoke(playerController);
    }
}
