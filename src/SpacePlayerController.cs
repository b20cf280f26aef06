using HawkNetworking;
using UnityEngine;

/// <summary>
/// A player in space: a PlayerController that also has a space save (the helmet), kept with the
/// player's save data. The owner sends it to every peer when it changes.
/// </summary>
public class SpacePlayerController : PlayerController
{
    private byte RPC_CLIENT_SYNC_SPACE_PLAYER;

    private SaveSpacePlayer saveSpacePlayer;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SYNC_SPACE_PLAYER = networkObject.RegisterRPC(ClientSyncSpacePlayer);
    }

    public SaveSpacePlayer GetSaveSpacePlayer()
    {
        if (saveSpacePlayer == null)
        {
            saveSpacePlayer = GetPlayerPersistentData().ExternalData.GetData<SaveSpacePlayer>(SaveSpacePlayer.Guid);
        }

        return saveSpacePlayer;
    }

    /// <summary>
    /// Owner: sends the space save to every peer.
    /// </summary>
    public void ClientSyncSpacePlayer()
    {
        if (!IsLocal())
        {
            return;
        }

        SaveSpacePlayer save = GetSaveSpacePlayer();
        networkObject.SendRPC(RPC_CLIENT_SYNC_SPACE_PLAYER, RPCRecievers.All, save.currentHelmetGuid, save.currentHelmetColor);
    }

    private void ClientSyncSpacePlayer(HawkNetReader reader, HawkRPCInfo info)
    {
        string helmetGuid = reader.ReadString();
        Color helmetColor = reader.ReadColor();
        if (info.sender != networkObject.GetOwner())
        {
            return;
        }

        SaveSpacePlayer save = GetSaveSpacePlayer();
        save.currentHelmetGuid = helmetGuid;
        save.currentHelmetColor = helmetColor;
    }
}
