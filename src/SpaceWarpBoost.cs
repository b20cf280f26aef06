/*
 * Warps a player's space ship when it touches a trigger collider, then plays a warp clip for all
 * receivers. NetworkStart subscribes to the collider trigger; on entry, a PlayerSpaceShipWarp
 * found on the collider or its parents is asked to warp by warpDistance, and a true result sends
 * the RPC that cross-fades the clip.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceWarpBoost : HawkNetworkSubBehaviour {
    byte RPC_CLIENT_WARP;

    [SerializeField] ColliderTriggerEvent colliderTrigger;
    [SerializeField] Animation animation;
    [SerializeField] AnimationClip warpClip;
    /// <summary>
    /// Passed to ServerWarp and also used as the gizmo line's length.
    /// </summary>
    [SerializeField] float warpDistance = 50.0f;

    public override void RegisterRPCs(HawkNetworkObject networkObject) {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_WARP = networkObject.RegisterRPC(ClientWarp, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject) {
        base.NetworkStart(networkObject);
        
        colliderTrigger.onTriggerEnter.AddListener(OnColliderTriggerEnter);
    }

    void OnColliderTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider) {
        // GetComponentInParent also searches the collider's own object, so a hit on any child
        // collider of the ship counts.
        if (collider.GetComponentInParent<PlayerSpaceShipWarp>() is { } spaceShipWarp && spaceShipWarp) {
            // The animation is sent only when the ship's warp succeeds.
            if (spaceShipWarp.ServerWarp(warpDistance, false)) {
                networkObject.SendRPC(RPC_CLIENT_WARP, RPCRecievers.All);
            }
        }
    }

    void ClientWarp(HawkNetReader reader, HawkRPCInfo info) {
        if (animation && warpClip) {
            // Blends into the warp clip over 0.3 seconds.
            animation.CrossFade(warpClip.name, 0.3f);
        }
    }

    void OnDrawGizmos() {
        Gizmos.color = Color.cyan;
        // Draws warpDistance along this object's forward, e.g. a 50 unit line.
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * warpDistance);
    }
}
