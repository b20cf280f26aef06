/*
 * Drives a physical flipper from an animation. Any solid collider entering the trigger is
 * ragdolled on whichever peer sees it. On the server it also starts one flip at a time: an RPC
 * makes all clients play the flip clip. Then, on each physics step while the clip plays, flipperRB
 * is rotated to match the animated flipperTarget, so the rigidbody follows the animation and can
 * push bodies.
 */
using FMODUnity;
using HawkNetworking;
using System.Collections;
using UnityEngine;

public class SpacePlayAreaFlipper : HawkNetworkBehaviour
{
    private byte RPC_CLIENT_TRIGGER_ANIMATION;

    [SerializeField] private Animation animation;
    [SerializeField] private AnimationClip flipClip;

    [SerializeField] private Rigidbody flipperRB;
    [SerializeField] private Transform flipperTarget;

    [SerializeField] private ColliderTriggerEvent triggerEvent;

    private Coroutine serverSimulateFlipperCoroutine;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER_ANIMATION = networkObject.RegisterRPC(ClientTriggerAnimation, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        triggerEvent.onTriggerEnter.AddListener(OnColliderTriggerEnter);
    }

    private void OnColliderTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        // Ignores trigger colliders, so only solid bodies set off the flipper.
        if (collider.isTrigger)
        {
            return;
        }

        var ragdollController = collider.GetComponentInParent<RagdollController>();
        if (ragdollController)
        {
            // Runs before the server check, so every peer ragdolls the character locally.
            ragdollController.Ragdoll();
        }

        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (serverSimulateFlipperCoroutine == null)
        {
            serverSimulateFlipperCoroutine = StartCoroutine(ServerSimulateFlipper());
        }
    }

    private IEnumerator ServerSimulateFlipper()
    {
        networkObject.SendRPC(RPC_CLIENT_TRIGGER_ANIMATION, RPCRecievers.AllClients);

        // Animation is triggered next frame on clients. Wait 1 frame, then play for duration.
        yield return null;

        var fixedUpdate = new WaitForFixedUpdate();

        // Ends when the clip stops on this machine; if it never starts here, only the final
        // rotation below is applied.
        while (animation.isPlaying)
        {
            yield return fixedUpdate;

            {
                if (flipperRB && flipperTarget)
                {
                    flipperRB.MoveRotation(flipperTarget.rotation);
                }
            }
        }

        // One last sync after the clip ends, so the rigidbody rests at the animation's final pose.
        if (flipperRB && flipperTarget)
        {
            flipperRB.MoveRotation(flipperTarget.rotation);
        }

        // Clearing the handle lets the next entry start another flip.
        serverSimulateFlipperCoroutine = null;
    }

    private void ClientTriggerAnimation(HawkNetReader reader, in HawkRPCInfo info)
    {
        if (animation && flipClip)
        {
            animation.Play(flipClip.name);
        }
    }
}
