/*
 * Plays a broken-reader effect on every client when the mission dialog on the same object starts
 * playing. The peer where playback starts sends a request to the server, which relays it to all
 * clients, and each client plays brokenFX.
 */
using HawkNetworking;
using UnityEngine;

[RequireComponent(typeof(MissionCommonComponentActionInteractMissionDialog))]
public class SpaceCraftDamaged_BrokenKeyCardReader : HawkNetworkSubBehaviour
{
    byte RPC_SERVER_TRIGGER_FX;
    byte RPC_CLIENT_TRIGGER_FX;

    [SerializeField]
    BaseParticleInstance brokenFX;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        // Registered without a validation mask, unlike the client RPC, so a peer that is not the
        // server can send the request.
        RPC_SERVER_TRIGGER_FX = networkObject.RegisterRPC(ServerTriggerFX);
        RPC_CLIENT_TRIGGER_FX = networkObject.RegisterRPC(ClientTriggerFX, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // RequireComponent keeps this dialog on the object, so the subscription normally finds it.
        MissionCommonComponentActionInteractMissionDialog missionDialog = GetComponent<MissionCommonComponentActionInteractMissionDialog>();
        if (missionDialog)
        {
            missionDialog.onStartedPlaying += MissionDialog_OnStartedPlaying;
        }
    }

    void MissionDialog_OnStartedPlaying(PlayerController controller)
    {
        networkObject.SendRPC(RPC_SERVER_TRIGGER_FX, RPCRecievers.Server);
    }

    private void ServerTriggerFX(HawkNetReader reader, HawkRPCInfo info)
    {
        networkObject.SendRPC(RPC_CLIENT_TRIGGER_FX, RPCRecievers.AllClients);
    }

    private void ClientTriggerFX(HawkNetReader reader, HawkRPCInfo info)
    {
        brokenFX.PopPlayPush(SoundRoom.MusicWorldMap);
    }
}
