/*
 * Drives a trailer attached to a vehicle. While the parent PlayerVehicle is enabled, one coroutine
 * redraws a line between ourTransform and targetTransform every frame. On the server, another
 * coroutine applies torque each physics step to turn the rigidbody toward targetRBRotation.
 * OnVehicleEnabledChanged is the only place that starts them, and it stops both when the vehicle
 * is disabled. Collisions send a crash RPC to all peers, which plays the crash sound.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class PlayerSpaceHovercraftTrailer : HawkNetworkSubBehaviour
{
    [SerializeField]
    private Transform targetTransform;

    [SerializeField]
    private Transform ourTransform;

    [SerializeField]
    private LineRenderer lineRenderer;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private Transform targetRBRotation;

    private Coroutine updateLineRendererCoroutine;

    private PlayerVehicle playerVehicle;

    private Coroutine updatePhysicsCoroutine;

    private PlayerSpaceHovercraftSound hovercraftSound;

    private Rigidbody rigidbody;

    /// <summary>
    /// Shared by all instances and built once, with zero marking it as not yet set. It covers every
    /// layer except Ragdoll, so hitting a ragdoll never counts as a crash.
    /// </summary>
    private static int CrashMask = 0;

    private byte RPC_CLIENT_PLAY_CRASH;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_PLAY_CRASH = networkObject.RegisterRPC(ClientPlayCrash, RPCValidateMask.NONE);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (CrashMask == 0)
        {
            CrashMask = ~LayerMask.GetMask("Ragdoll");
        }

        hovercraftSound = GetComponent<PlayerSpaceHovercraftSound>();
    }

    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);
        
        lineRenderer.enabled = false;

        playerVehicle = GetComponentInParent<PlayerVehicle>();
        // Subscribes, then applies the current state at once so that a vehicle already enabled
        // starts its coroutines.
        playerVehicle.onVehicleEnabledChanged += OnVehicleEnabledChanged;
        OnVehicleEnabledChanged(playerVehicle.IsVehicleEnabled());
    }

    private void OnDisable()
    {
        // Forgets the handles so that a later state change does not try to stop them.
        updateLineRendererCoroutine = null;
        updatePhysicsCoroutine = null;
    }

    IEnumerator UpdatePhysics()
    {
        rigidbody = GetComponent<Rigidbody>();

        WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

        // Without a rigidbody the coroutine ends and no torque is applied.
        if (rigidbody == false)
        {
            yield break;
        }

        while (true)
        {
            // Resumes after each physics step, so torque is added once per fixed update.
            yield return waitForFixedUpdate;

            Vector3 torque = HawkMathUtils.ComputeTorque(rigidbody, targetRBRotation.rotation);

            rigidbody.AddTorque(torque);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (networkObject == null)
            return;
        if (PlayerVehicleRoadMovement.HasCrashed(collision, this.transform, CrashMask,
            out ContactPoint contactPoint, out float impactForce))
        {
            // Sent unreliably, so a client can miss a crash sound.
            networkObject.SendRPCUnreliable(RPC_CLIENT_PLAY_CRASH, RPCRecievers.All,
                contactPoint.point, impactForce);
        }
    }

    private void OnVehicleEnabledChanged(bool bVehicleEnabled)
    {
        if (bVehicleEnabled)
        {
            if (updateLineRendererCoroutine != null)
            {
                StopCoroutine(updateLineRendererCoroutine);
            }

            updateLineRendererCoroutine = StartCoroutine(UpdateLineRenderer());

            // Any previous physics coroutine is stopped on every enable, so clients end up with
            // none and the server with exactly one.
            if (updatePhysicsCoroutine != null)
            {
                StopCoroutine(updatePhysicsCoroutine);
                updatePhysicsCoroutine = null;
            }

            if (networkObject != null && networkObject.IsServer())
            {
                updatePhysicsCoroutine = StartCoroutine(UpdatePhysics());
            }
        }
        else
        {
            if (updateLineRendererCoroutine != null)
            {
                StopCoroutine(updateLineRendererCoroutine);
                updateLineRendererCoroutine = null;
            }

            if (updatePhysicsCoroutine != null)
            {
                StopCoroutine(updatePhysicsCoroutine);
                updatePhysicsCoroutine = null;
            }


            // Hidden explicitly, since the stopped coroutine no longer updates it.
            lineRenderer.enabled = false;
        }
        
        // The animator follows the enabled state on every peer.
        if (animator)
        {
            animator.SetBool("bVehicleEnabled", bVehicleEnabled);
        }
    }

    IEnumerator UpdateLineRenderer()
    {
        Vector3[] points = new Vector3[2];
        lineRenderer.positionCount = 2;
        lineRenderer.useWorldSpace = true;

        for (int i = 0; i < 1; i++)
        {
            points[i] = ourTransform.position;
        }

        points[1] = targetTransform.position;

        while (true)
        {
            yield return null;

            Vector3 ourPos = ourTransform.position;
            Vector3 theirPos = targetTransform.position;

            // The line is hidden when its ends are closer than about 0.32 units (squared distance
            // 0.1); e.g. ends 0.2 apart give 0.04, so no line is drawn.
            lineRenderer.enabled = (ourPos - theirPos).sqrMagnitude > 0.1f;

            if (lineRenderer.enabled)
            {
                points[0] = ourPos;
                points[1] = theirPos;

                lineRenderer.SetPositions(points);
            }
        }
    }

    private void ClientPlayCrash(HawkNetReader reader, HawkRPCInfo info)
    {
        // Reads both values in send order; only the force reaches the sound.
        Vector3 position = reader.ReadVector3();
        float impactForce = reader.ReadSingle();

        if (hovercraftSound)
        {
            hovercraftSound.PlayCrash(impactForce);
        }
    }
}
