/*
 * A crystal plays a hit animation on every peer when it is struck by a hand tool or a space
 * projectile, and reports each hit through onHit. Both paths lead into OnServerCrystalHit, which
 * only acts on the server and sends the hit RPC to all. ClientHit then plays the clip and raises
 * onHit, which SpaceVoidCrystalPuzzle listens to on the server.
 */
using HawkNetworking;
using UnityEngine;

class SpaceVoidCrystal : HawkNetworkBehaviour, ISpaceProjectileCallback
{
    byte RPC_CLIENT_HIT;

    [SerializeField]
    Animation animation;

    [SerializeField]
    AnimationClip hitClip;

    public event System.Action<SpaceVoidCrystal> onHit;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_HIT = networkObject.RegisterRPC(ClientHit, RPCValidateMask.Server);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (networkObject == null)
        {
            return;
        }

        HandTool handTool = collision.collider.GetComponentInParent<HandTool>();

        sbyte hardness;
        // A hit counts only when the crystal is not already animating and the tool's TryHit
        // succeeds.
        if (handTool && animation && !animation.isPlaying && handTool.TryHit(out hardness))
        {
            // The collision runs on every peer, but OnServerCrystalHit ignores it anywhere except
            // on the server.
            OnServerCrystalHit();
        }
    }

    void OnServerCrystalHit()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_HIT, HawkNetworking.RPCRecievers.All);
    }

    bool ISpaceProjectileCallback.OnSpaceProjectileHit(SpaceProjectile projectile)
    {
        if (networkObject != null && networkObject.IsServer())
        {
            OnServerCrystalHit();
        }

        //destroy the projectile/laser
        return true;
    }

    void ClientHit(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animation && hitClip)
        {
            animation.Play(hitClip.name);

            // onHit is raised only when the clip plays, so a crystal without an animation or
            // hitClip never reaches the puzzle.
            if (onHit != null)
            {
                onHit(this);
            }
        }
    }
}
