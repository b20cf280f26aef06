/*
 * Axe trap that kills players and breaks fences it touches, but only while its Animation is
 * playing. The Animation component is disabled at network start and is only enabled while at least
 * one player overlaps animateArea. ServerTrigger starts the trigger clip on the server and sends
 * an RPC that plays the particle effect on every peer. NetworkStart registers the collision and
 * trigger listeners. NetworkPost checks the area for players already inside and then subscribes to
 * its enter and exit events.
 */
using HawkNetworking;
using UnityEngine;

class SpaceVoidAxeTrap : HawkNetworkBehaviour
{
    byte RPC_CLIENT_TRIGGER;

    [SerializeField]
    Animation animation;

    [SerializeField]
    BaseParticleInstance playOnStart;

    [SerializeField]
    AnimationClip triggerClip;

    [SerializeField]
    CollisionEvent collisionEvent;

    [SerializeField]
    ColliderTriggerEvent triggerEvent;

    [SerializeField]
    WobblyPlayerCharacterTriggerNonNetworked animateArea;

    /// <summary>
    /// Set by the first ServerTrigger that gets past its checks; no code in this class clears it,
    /// so later calls return early.
    /// </summary>
    bool bPlaying = false;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER = networkObject.RegisterRPC(ClientTrigger, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        collisionEvent.onCollisionEnter.AddListener(OnCollisionEventEnter);
        triggerEvent.onTriggerEnter.AddListener(OnColliderTriggerEnter);

        animation.enabled = false;
    }

    protected override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        // A player already standing in the area raises no first-enter event, so the first
        // overlapping player is handled directly before subscribing.
        if (animateArea.GetOverlappingPlayers().Count > 0)
        {
            OnFirstPlayerEnter_AnimateArea(animateArea.GetOverlappingPlayers()[0]);
        }
        animateArea.onFirstPlayerEnter += OnFirstPlayerEnter_AnimateArea;
        animateArea.onLastPlayerExit += OnLastPlayerExit_AnimateArea;
    }

    void OnFirstPlayerEnter_AnimateArea(PlayerCharacter playerCharacter)
    {
        if (animation)
        {
            // The Animation runs only while someone is in the area, and a disabled Animation does
            // not count as playing for the hit checks below.
            animation.enabled = true;
        }
    }

    void OnLastPlayerExit_AnimateArea(PlayerCharacter playerCharacter)
    {
        if (animation)
        {
            animation.enabled = false;
        }
    }

    public void ServerTrigger()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!animation)
        {
            return;
        }

        if (bPlaying)
        {
            return;
        }

        bPlaying = true;

        if (triggerClip)
        {
            animation.Play(triggerClip.name);
            animation.playAutomatically = true;
        }

        networkObject.SendRPC(RPC_CLIENT_TRIGGER, HawkNetworking.RPCRecievers.All);
    }

    void OnCollisionEventEnter(CollisionEvent collisionEvent, Collision collision)
    {
        // Contacts count only while the animation is playing, so an idle or disabled axe does no
        // harm.
        if (!animation || !animation.isPlaying)
        {
            return;
        }

        // The collider can sit on a child of the body, so the search falls back to the parents.
        PlayerBody playerBody = collision.gameObject.GetComponentElseParent<PlayerBody>();
        if (playerBody)
        {
            PlayerCharacter playerCharacter = playerBody.GetPlayerCharacter();
            if (playerCharacter)
            {
                playerCharacter.Kill(2f);
            }
        }
    }

    void OnColliderTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        if (!animation || !animation.isPlaying)
        {
            return;
        }

        // Fence pieces may be child colliders, so the Fence is looked up on the collider or its
        // parents.
        Fence fence = collider.GetComponentInParent<Fence>();
        if (fence)
        {
            fence.BrakeFence();
        }
    }

    void ClientTrigger(HawkNetReader reader, HawkRPCInfo info)
    {
        playOnStart.PopPlayPush();
    }
}
