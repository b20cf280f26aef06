/*
 * Plays an animation clip on every peer when triggered on the server: ServerTrigger only sends the
 * RPC, and ClientTrigger does the animation.
 */
using HawkNetworking;
using UnityEngine;

class SpaceVoidPlantBlob : HawkNetworkBehaviour
{
    byte RPC_CLIENT_TRIGGER;
    
    [SerializeField]
    Animation animation;

    [SerializeField]
    AnimationClip clip;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER = networkObject.RegisterRPC(ClientTrigger, RPCValidateMask.Server);
    }

    public void ServerTrigger()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_TRIGGER, HawkNetworking.RPCRecievers.All);
    }

    void ClientTrigger(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animation && clip)
        {
            // CrossFade blends from whatever is playing into the clip instead of cutting to it.
            animation.CrossFade(clip.name);
        }
    }
}
