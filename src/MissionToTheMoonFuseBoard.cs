/*
 * On the server, a non-trigger collider whose DynamicObject matches correctFusePrefab or an entry
 * of otherFusesPrefabs starts ServerCheck. ServerCheck snaps the fuse into fuseLocationTransform
 * with a FixedJoint and broadcasts the snap and verdict sounds. After a wait, it either marks the
 * board completed or releases the fuse and pushes it out. Clients only play sounds, particles and
 * the UnityEvents when server RPCs arrive. Only one check runs at a time, and a new one must wait
 * FuseCooldownTime after the previous one ended.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using FMODUnity;

/// <summary>
/// Fuse socket. The correct fuse or a listed other one dropped in is snapped, held, judged after 2
/// seconds, and either kept (correct) or pushed back out (wrong).
/// </summary>
public class MissionToTheMoonFuseBoard : HawkNetworkBehaviour
{
    /// <summary>
    /// The number of seconds after a check ends before the next fuse is accepted.
    /// </summary>
    private const float FuseCooldownTime = 1f;

    private byte RPC_CLIENT_ON_COMPLETE;
    private byte RPC_CLIENT_ON_FAILED;
    private byte RPC_CLIENT_SNAP_FUSE;
    private byte RPC_CLIENT_PLAY_SUCCESS;
    private byte RPC_CLIENT_PLAY_FAILED;
    private byte RPC_CLIENT_PLAY_WRONG_PARTICLE;

    [SerializeField]
    private ColliderTriggerEvent triggerEvent;

    [SerializeField]
    private AssetReference correctFusePrefab;
    [SerializeField]
    private AssetReference[] otherFusesPrefabs;

    [SerializeField]
    private UnityEvent onCompleted;
    [SerializeField]
    private UnityEvent onFailed;

    [SerializeField, EventRef]
    private string successFuseSoundOneshot;
    [SerializeField, EventRef]
    private string failedFuseSoundOneshot;
    [SerializeField, EventRef]
    private string snapFuseSoundOneshot;

    [SerializeField]
    private Transform fuseLocationTransform;
    [SerializeField]
    private Transform wrongForceDir;
    [SerializeField]
    private float wrongForceAmount = 10f;

    [SerializeField]
    private BaseParticle wrongParticle;

    /// <summary>
    /// Non-null while a check is running, and it blocks further triggers until ServerCheck clears
    /// it at the end.
    /// </summary>
    private Coroutine checkCoroutine;

    /// <summary>
    /// Set only by ClientOnComplete. Once it is true, no fuse starts a check.
    /// </summary>
    private bool bCompleted = false;

    /// <summary>
    /// Holds Time.time from when the last check finished. If a check ended at 10.0, a fuse entering
    /// at 10.5 is ignored and one entering at 11.0 is accepted.
    /// </summary>
    private float timeSinceLastFuse = 0;

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        triggerEvent.onTriggerEnter.AddListener(OnColliderTriggerEvent);
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SNAP_FUSE = networkObject.RegisterRPC(ClientSnapFuse, validationMask: RPCValidateMask.Server);
        RPC_CLIENT_ON_COMPLETE = networkObject.RegisterRPC(ClientOnComplete, validationMask: RPCValidateMask.Server);
        RPC_CLIENT_ON_FAILED = networkObject.RegisterRPC(ClientOnFailed, validationMask: RPCValidateMask.Server);
        RPC_CLIENT_PLAY_SUCCESS = networkObject.RegisterRPC(ClientPlaySuccess, validationMask: RPCValidateMask.Server);
        RPC_CLIENT_PLAY_FAILED = networkObject.RegisterRPC(ClientPlayFailed, validationMask: RPCValidateMask.Server);
        RPC_CLIENT_PLAY_WRONG_PARTICLE = networkObject.RegisterRPC(ClientPlayWrongParticle, validationMask: RPCValidateMask.Server);
    }

    private void OnColliderTriggerEvent(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        // A trigger collider never counts as an inserted fuse.
        if (collider.isTrigger) return;

        // A running check, a missing network object, the client side, a completed board and the
        // cooldown each reject the contact before any component lookup.
        if (checkCoroutine != null) return;

        if (networkObject == null) return;

        if (!networkObject.IsServer()) return;

        if (bCompleted) return;

        if (Time.time - timeSinceLastFuse < FuseCooldownTime) return;

        var dynamicObject = collider.GetComponentInParent<DynamicObject>();
        if (dynamicObject)
        {
            // Only the correct fuse or assets listed in otherFusesPrefabs start a check.
            if (IsFuseAllowed(dynamicObject))
            {
                checkCoroutine = StartCoroutine(ServerCheck(dynamicObject));
            }
        }
    }
    private IEnumerator ServerCheck(DynamicObject dynamicObject)
    {
        // Only the exact correct asset counts as correct. Listed other fuses pass IsFuseAllowed
        // but take the wrong branch.
        bool bCorrect = correctFusePrefab.AssetGUID == dynamicObject.GetAssetIdRaw();

        FixedJoint holder = null;

        if (fuseLocationTransform)
        {
            // The fuse is dropped from any hands, placed at fuseLocationTransform through both its
            // rigidbody and its transform, and kept from colliding while it is held.
            dynamicObject.ForceUngrabAll();

            var rigidbody = dynamicObject.GetRigidbody();
            if (rigidbody)
            {
                rigidbody.position = fuseLocationTransform.position;
                rigidbody.rotation = fuseLocationTransform.rotation;
                rigidbody.detectCollisions = false;
            }
            dynamicObject.gameObject.transform.SetPositionAndRotation(fuseLocationTransform.position, fuseLocationTransform.rotation);
            // The joint has no connected body, so it pins the fuse to its world position.
            holder = dynamicObject.gameObject.AddComponent<FixedJoint>();
        }

        networkObject.SendRPC(RPC_CLIENT_SNAP_FUSE, RPCRecievers.All);

        if (bCorrect)
        {
            networkObject.SendRPC(RPC_CLIENT_PLAY_SUCCESS, RPCRecievers.All);
        }
        else
        {
            networkObject.SendRPC(RPC_CLIENT_PLAY_FAILED, RPCRecievers.All);
        }

        yield return new WaitForSeconds(2f);

        // On success the joint is kept and collisions stay off, so the fuse stays seated.
        // SetAllowedSceneChanged(false) is applied to its WorldDynamicObject.
        if (bCorrect)
        {
            networkObject.SendRPC(RPC_CLIENT_ON_COMPLETE, true, RPCRecievers.All);

            if (dynamicObject)
            {
                var worldDynObj = dynamicObject.GetComponent<WorldDynamicObject>();
                if (worldDynObj)
                {
                    worldDynObj.SetAllowedSceneChanged(false);
                }
            }
        }
        else
        {
            if (holder)
            {
                // The joint is removed first and one physics step is waited, so the push acts on a
                // free body.
                Destroy(holder);
            }

            yield return new WaitForFixedUpdate();

            networkObject.SendRPC(RPC_CLIENT_PLAY_WRONG_PARTICLE, RPCRecievers.All);

            if (dynamicObject)
            {

                var locRB = dynamicObject.GetRigidbody();
                if (locRB && wrongForceDir)
                {
                    locRB.position += wrongForceDir.forward;
                    // The body is moved one unit along wrongForceDir and given a velocity change
                    // of wrongForceAmount × fixedDeltaTime. For example, 10 × 0.02 gives 0.2 units
                    // per second.
                    locRB.AddForce(wrongForceDir.forward * wrongForceAmount * Time.fixedDeltaTime, ForceMode.VelocityChange);
                    locRB.detectCollisions = true;
                }
            }

            networkObject.SendRPC(RPC_CLIENT_ON_FAILED, RPCRecievers.All);
        }

        // The cooldown counts from the end of the check, not from when the fuse was inserted.
        timeSinceLastFuse = Time.time;
        checkCoroutine = null;
    }

    private void ClientSnapFuse(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(snapFuseSoundOneshot))
        {
            if (fuseLocationTransform)
            {
                RuntimeManager.PlayOneShot(snapFuseSoundOneshot, fuseLocationTransform.position);
            }
        }
    }

    private void ClientOnFailed(HawkNetReader reader, HawkRPCInfo info)
    {
        onFailed?.Invoke();
    }

    private void ClientOnComplete(HawkNetReader reader, HawkRPCInfo info)
    {
        bCompleted = true;
        onCompleted?.Invoke();
    }

    private void ClientPlayFailed(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(failedFuseSoundOneshot))
        {
            RuntimeManager.PlayOneShot(failedFuseSoundOneshot, transform.position);
        }
    }

    private void ClientPlaySuccess(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(successFuseSoundOneshot))
        {
            RuntimeManager.PlayOneShot(successFuseSoundOneshot, transform.position);
        }
    }

    private void ClientPlayWrongParticle(HawkNetReader reader, HawkRPCInfo info)
    {
        if (wrongParticle)
        {
            wrongParticle.Play();
        }
    }

    /// <summary>
    /// Compares the object's raw asset id with the GUID of each prefab. It returns false when none
    /// match, which includes an empty otherFusesPrefabs.
    /// </summary>
    public bool IsFuseAllowed(DynamicObject fuseObject)
    {
        if (correctFusePrefab.AssetGUID == fuseObject.GetAssetIdRaw())
        {
            return true;
        }
        for (int i = 0; i < otherFusesPrefabs.Length; ++i)
        {
            if (otherFusesPrefabs[i].AssetGUID == fuseObject.GetAssetIdRaw())
            {
                return true;
            }
        }
        return false;
    }
}
