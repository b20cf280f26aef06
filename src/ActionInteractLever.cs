/*
 * A player's interact only asks the server to flip the lever. The server answers by sending the
 * new position to all peers. Each peer keeps its own bPulled and fires the events from
 * ClientSetPulled. The two Server methods broadcast only when they run on the server, so calling
 * them on a client does nothing.
 */
using HawkNetworking;
using UnityEngine.Events;

/// <summary>
/// A lever: a player's interact asks the server to flip it, and every peer hears the new position
/// (onLeverPulledChanged) and each pull (onLeverPulled). The server also sets it and whether it can
/// be used.
/// </summary>
public class ActionInteractLever : ActionInteract
{
    public UnityEvent onLeverPulled = new UnityEvent();
    public UnityEvent<bool> onLeverPulledChanged = new UnityEvent<bool>();

    private byte RPC_SERVER_FLIP;
    private byte RPC_CLIENT_SET_PULLED;
    private byte RPC_CLIENT_SET_INTERACTABLE;

    private bool bPulled;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_FLIP = networkObject.RegisterRPC(ServerFlip);
        // Both client RPCs are registered with the Server mask, so only the server can move or
        // lock the lever for the other peers.
        RPC_CLIENT_SET_PULLED = networkObject.RegisterRPC(ClientSetPulled, RPCValidateMask.Server);
        RPC_CLIENT_SET_INTERACTABLE = networkObject.RegisterRPC(ClientSetInteractable, RPCValidateMask.Server);
    }

    protected override void OnInteract(PlayerController playerController)
    {
        networkObject?.SendRPC(RPC_SERVER_FLIP, RPCRecievers.Server);
    }

    public void ServerSetLeverPulled(bool bPulled)
    {
        if (networkObject != null && networkObject.IsServer())
            networkObject.SendRPC(RPC_CLIENT_SET_PULLED, RPCRecievers.All, bPulled);
    }

    public void ServerSetInteractable(bool bInteractable)
    {
        if (networkObject != null && networkObject.IsServer())
            networkObject.SendRPC(RPC_CLIENT_SET_INTERACTABLE, RPCRecievers.All, bInteractable);
    }

    private void ServerFlip(HawkNetReader reader, HawkRPCInfo info)
    {
        // The new position is the opposite of bPulled as the server holds it. A request that comes
        // while the lever can't be used is dropped.
        if (bInteractable)
            ServerSetLeverPulled(!bPulled);
    }

    private void ClientSetPulled(HawkNetReader reader, HawkRPCInfo info)
    {
        bool bNewPulled = reader.ReadBoolean();
        // Receiving the same position again fires nothing. For example, two sets to true fire
        // onLeverPulled once.
        if (bNewPulled == bPulled)
            return;

        bPulled = bNewPulled;
        onLeverPulledChanged.Invoke(bPulled);
        // onLeverPulled fires only when the lever moves to pulled. Pushing it back fires only
        // onLeverPulledChanged with false.
        if (bPulled)
            onLeverPulled.Invoke();
    }

    private void ClientSetInteractable(HawkNetReader reader, HawkRPCInfo info)
    {
        bInteractable = reader.ReadBoolean();
    }
}
