/*
 * Dart trap that, when triggered on the server, plays a fire animation and a dart particle effect
 * on every peer through one RPC. ServerTrigger refuses while either the animation or the effect is
 * still playing, so a new volley starts only after both have finished.
 */
using HawkNetworking;
using UnityEngine;

class SpaceVoidDartTrap : HawkNetworkBehaviour
{
    byte RPC_CLIENT_FIRE;

    [SerializeField]
    Animation animation;

    [SerializeField]
    AnimationClip fireClip;

    [SerializeField]
    BaseParticle dartFX;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_FIRE = networkObject.RegisterRPC(ClientFire, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
    }

    public void ServerTrigger()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!animation || animation.isPlaying)
        {
            return;
        }

        // A missing dartFX blocks firing altogether, not just the effect.
        if (!dartFX || dartFX.IsPlaying())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_FIRE, HawkNetworking.RPCRecievers.All);
    }

    void ClientFire(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animation && fireClip)
        {
            animation.Play(fireClip.name);
            // Sample applies the clip's pose immediately instead of waiting for the next animation
            // update.
            animation.Sample();
        }

        if (dartFX)
        {
            dartFX.Play();
        }
    }
}
