/*
 * Makes an anti-gravity generator snap onto and lock to the surface below it when deployed. At
 * network start it registers a permission check that raycasts down up to groundCheckDistance, and
 * it registers a deploy callback. On the server, that callback first detaches and clears the
 * surface listeners from the previous attachment. On deploy it then raycasts down without limit,
 * places and tilts the object onto the hit surface, gathers new listeners from the hit collider's
 * parents and locks the object there with a ConfigurableJoint; undeploy removes the joint. Each
 * peer plays the matching animation clip.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class AlienSecretGravityPuzzleAntiGravityGeneratorMoveable : HawkNetworkSubBehaviour
{
    [SerializeField]
    private AlienSecretGravityPuzzleAntiGravityGenerator gravityGenerator = null;

    [SerializeField]
    private float groundCheckDistance = 1f;

    [SerializeField]
    private Renderer[] rendererBounds = null;

    [SerializeField]
    private new Animation animation = null;

    [SerializeField]
    private AnimationClip deployClip = null;

    [SerializeField]
    private AnimationClip undeployClip = null;

    /// <summary>
    /// Built in NetworkStart from the World, Terrain, Building, Default and Vehicle layers; it
    /// stays zero until then.
    /// </summary>
    private int groundMask = 0;
    /// <summary>
    /// Joint from the last deploy; it is destroyed before a new one is added and on undeploy.
    /// </summary>
    private Joint joint = null;
    private DynamicObject dynamicObject = null;
    /// <summary>
    /// Listeners found on the surface hit by the last deploy; the list is created lazily on the
    /// server and refilled by GetComponentsInParent.
    /// </summary>
    private List<IAlienSecretGravityPuzzleAntiGravityGeneratorMoveableCallback> callbacks = null;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        gravityGenerator.isAllowedToDeploy.AddCallback(IsAllowedToDeploy);
        gravityGenerator.deployCallback += DeployCallback;

        groundMask = LayerMask.GetMask("World", "Terrain", "Building", "Default", "Vehicle");
    }

    public void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {

    }

    public void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {

    }

    void DeployCallback(bool bDeployed)
    {
        // Resolved on the first deploy change and cached after that.
        if(!dynamicObject)
        {
            dynamicObject = GetComponent<DynamicObject>();
        }

        if(networkObject.IsServer())
        {
            if(callbacks == null)
                callbacks = new List<IAlienSecretGravityPuzzleAntiGravityGeneratorMoveableCallback>();
            
            // Each still-valid listener from the previous attachment is told it is detached before
            // any deploy or undeploy, so no listener stays attached across a state change.
            foreach(var callback in callbacks)
            {
                if(callback.IsValid())
                {
                    callback.OnGravityGeneratorUnattached(this);
                }
            }
            callbacks.Clear();

            if(bDeployed)
            {
                if(dynamicObject)
                {
                    // Players holding the object are released before it is moved and locked.
                    dynamicObject.ForceUngrabAll();
                }

                Ray ray = new Ray(transform.position, Vector3.down);

                // With no renderers assigned, deploy only releases grabs, because the height
                // offset below needs their combined bounds.
                if(rendererBounds.Length > 0)
                {
                    Bounds bounds = rendererBounds[0].bounds;
                    for(int i = 1; i < rendererBounds.Length; ++i)
                        bounds.Encapsulate(rendererBounds[i].bounds);

                    if(Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, groundMask, QueryTriggerInteraction.Ignore))
                    {
                        // Lifts the object so its bounds sit on the hit point: a hit at y = 2 with
                        // a combined half height of 0.5 sets the position to y = 2.51, leaving a
                        // 0.01 gap.
                        transform.position = hit.point + Vector3.up * (bounds.extents.y + 0.01f);

                        // Replaces the whole rotation so the object's up axis matches the surface
                        // normal; any earlier yaw is lost.
                        Quaternion rot = Quaternion.FromToRotation(Vector3.up, hit.normal);
                        transform.rotation = rot;

                        if(joint)
                        {
                            Destroy(joint);
                        }

                        // GetComponentsInParent clears and refills the list, so callbacks now
                        // holds only the listeners on the hit collider and its active parents.
                        hit.collider.GetComponentsInParent(false, callbacks);
                        foreach(var callback in callbacks)
                        {
                            callback.OnGravityGeneratorAttached(this);
                        }

                        // All linear and angular motion is locked, which pins the object to the
                        // connected body, or to the world when the surface has no rigidbody.
                        joint = gameObject.AddComponent<ConfigurableJoint>();
                        (joint as ConfigurableJoint).xMotion = (joint as ConfigurableJoint).yMotion = (joint as ConfigurableJoint).zMotion =
                                                               (joint as ConfigurableJoint).angularXMotion = (joint as ConfigurableJoint).angularYMotion = (joint as ConfigurableJoint).angularZMotion = ConfigurableJointMotion.Locked;

                        (joint as ConfigurableJoint).swapBodies = true;

                        // Only a surface with a rigidbody gets connected, and collision between
                        // the two bodies stays enabled.
                        if(hit.rigidbody)
                        {
                            joint.enableCollision = true;
                            joint.connectedBody = hit.rigidbody;
                        }
                    }
                }
            }
            else if(joint)
            {
                Destroy(joint);
            }
        }

        // Runs on every peer, outside the server block, and needs all three references; PlayQueued
        // waits for the current clip to finish.
        if(animation && deployClip && undeployClip)
        {
            animation.PlayQueued(bDeployed ? deployClip.name : undeployClip.name);
        }
    }

    /// <summary>
    /// Deploying is allowed only when a non-trigger collider on the ground layers lies within
    /// groundCheckDistance straight below the object's position.
    /// </summary>
    bool IsAllowedToDeploy()
    {
        Ray ray = new Ray(transform.position, Vector3.down);
        if(Physics.Raycast(ray, groundCheckDistance, groundMask, QueryTriggerInteraction.Ignore))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Editor-only drawing of the ground-check ray used by IsAllowedToDeploy.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + Vector3.down * groundCheckDistance);
    }
}
