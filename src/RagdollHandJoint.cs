using ModWobblyLife;
using UnityEngine;

/// <summary>
/// A hand that points and grabs. On its owner's machine it reads the player's point and grab
/// buttons: a grab takes the nearest solid collider within reach of the anchor, passing over what
/// is marked NonGrabbable or whose IModGrabbable says no. A held object is kept at the hand each
/// physics step. Grabs and releases are reported to the object's GrabStat and IGrabInteract
/// components and to this hand's listeners.
/// </summary>
public class RagdollHandJoint : PlayerHand
{
    public delegate void RagdollHandJointPointingCallback(RagdollHandJoint handJoint, bool bPointing);
    public delegate void RagdollHandJointGrabbingCallback(RagdollHandJoint handJoint, bool bGrabbing);

    public event RagdollHandJointPointingCallback onPointingChanged;
    public event RagdollHandJointGrabbingCallback onGrabbingChanged;

    [SerializeField]
    private Transform anchorTransform;

    [SerializeField]
    private string grabActionName = "Character_Grab_Left";

    [SerializeField]
    private string pointActionName = "Character_Point_Left";

    [SerializeField]
    private float grabRadius = 0.5f;

    private bool bPointing;

    private GameObject grabbingObject;
    private Vector3 localPositionToGrab;
    private bool bLockRotation;
    private Quaternion grabRotationOffset;

    internal void SetActionNames(string grabActionName, string pointActionName)
    {
        this.grabActionName = grabActionName;
        this.pointActionName = pointActionName;
    }

    public Transform GetAnchorTransform()
    {
        return anchorTransform ? anchorTransform : transform;
    }

    public PlayerCharacter GetPlayerCharacter()
    {
        return GetComponentInParent<PlayerCharacter>();
    }

    public bool IsPointing()
    {
        return bPointing;
    }

    public bool IsGrabbing()
    {
        return grabbingObject;
    }

    public GameObject GetGrabbingObject()
    {
        return grabbingObject;
    }

    /// <summary>
    /// The held point, in the held object's local space.
    /// </summary>
    public Vector3 GetCurrentLocalPositionToGrab()
    {
        return localPositionToGrab;
    }

    /// <summary>
    /// Lets go of anything held, then holds target at localPosition (in the space of its body). With
    /// bLockRotation the object also turns with the hand.
    /// </summary>
    public void ForceGrab(GameObject target, Vector3 localPosition = default, bool bLockRotation = false)
    {
        ForceUngrab();
        if (!target)
        {
            return;
        }

        grabbingObject = target;
        localPositionToGrab = localPosition;
        this.bLockRotation = bLockRotation;
        grabRotationOffset = Quaternion.Inverse(GetAnchorTransform().rotation) * GetHeldTransform().rotation;

        PlayerCharacter character = GetPlayerCharacter();
        GrabStat grabStat = target.GetComponentInParent<GrabStat>();
        if (grabStat)
        {
            grabStat.AddGrabber(character, this);
        }

        foreach (IGrabInteract grabInteract in target.GetComponentsInParent<IGrabInteract>())
        {
            grabInteract.OnPlayerArmGrab(character, this);
        }

        onGrabbingChanged?.Invoke(this, true);
    }

    public void ForceUngrab()
    {
        if (grabbingObject is null)
        {
            return;
        }

        GameObject released = grabbingObject;
        grabbingObject = null;

        // A destroyed object has nobody left to tell but this hand's listeners.
        if (released)
        {
            PlayerCharacter character = GetPlayerCharacter();
            GrabStat grabStat = released.GetComponentInParent<GrabStat>();
            if (grabStat)
            {
                grabStat.RemoveGrabber(character, this);
            }

            foreach (IGrabInteract grabInteract in released.GetComponentsInParent<IGrabInteract>())
            {
                grabInteract.OnPlayerArmRelease(character, this);
            }
        }

        onGrabbingChanged?.Invoke(this, false);
    }

    /// <summary>
    /// Makes the arm's colliders (the body's, in this rig) pass through the given colliders, or
    /// collide with them again.
    /// </summary>
    public void SetIgnoreUpperArmColliders(bool bIgnore, Collider[] colliders)
    {
        if (colliders == null)
        {
            return;
        }

        PlayerCharacter character = GetPlayerCharacter();
        Collider[] armColliders = character ? character.GetComponents<Collider>() : GetComponents<Collider>();
        foreach (Collider armCollider in armColliders)
        {
            foreach (Collider other in colliders)
            {
                if (other)
                {
                    Physics.IgnoreCollision(armCollider, other, bIgnore);
                }
            }
        }
    }

    private void SetPointing(bool bPointing)
    {
        if (this.bPointing == bPointing)
        {
            return;
        }

        this.bPointing = bPointing;
        onPointingChanged?.Invoke(this, bPointing);
    }

    private void Update()
    {
        PlayerCharacter character = GetPlayerCharacter();
        PlayerController controller = character ? character.GetPlayerController() : null;
        if (!controller || !controller.IsLocal())
        {
            return;
        }

        PlayerControllerInputManager inputManager = controller.GetPlayerControllerInputManager();
        bool bInputEnabled = inputManager && inputManager.IsGameplayInputEnabled();
        Rewired.Player player = inputManager ? inputManager.GetRewiredPlayer() : null;

        SetPointing(bInputEnabled && player != null && player.GetButton(pointActionName));

        if (!bInputEnabled || player == null)
        {
            return;
        }

        if (player.GetButtonDown(grabActionName) && !IsGrabbing() && IsAllowedToGrab())
        {
            Collider nearest = FindNearestGrabbable(character);
            if (nearest)
            {
                ForceGrab(nearest.gameObject, HeldTransformOf(nearest.gameObject).InverseTransformPoint(nearest.ClosestPoint(GetAnchorTransform().position)));
            }
        }
        else if (player.GetButtonUp(grabActionName) && IsGrabbing())
        {
            ForceUngrab();
        }
    }

    private Collider FindNearestGrabbable(PlayerCharacter character)
    {
        Vector3 anchor = GetAnchorTransform().position;
        Collider nearest = null;
        float nearestSqrDistance = float.MaxValue;
        foreach (Collider collider in Physics.OverlapSphere(anchor, grabRadius, Physics.AllLayers, QueryTriggerInteraction.Ignore))
        {
            IModGrabbable grabbable = collider.GetComponentInParent<IModGrabbable>();
            if (collider.GetComponentInParent<PlayerCharacter>() == character || collider.GetComponentInParent<NonGrabbable>()
                || (grabbable != null && !grabbable.IsGrabbable()))
            {
                continue;
            }

            float sqrDistance = (collider.ClosestPoint(anchor) - anchor).sqrMagnitude;
            if (sqrDistance < nearestSqrDistance)
            {
                nearestSqrDistance = sqrDistance;
                nearest = collider;
            }
        }

        return nearest;
    }

    private void FixedUpdate()
    {
        if (grabbingObject is null)
        {
            return;
        }

        if (!grabbingObject)
        {
            ForceUngrab();
            return;
        }

        // The held body hangs at the hand: the held point is moved onto the anchor.
        Transform anchor = GetAnchorTransform();
        Rigidbody body = grabbingObject.GetComponentInParent<Rigidbody>();
        Transform moved = GetHeldTransform();
        if (bLockRotation)
        {
            moved.rotation = anchor.rotation * grabRotationOffset;
        }

        moved.position += anchor.position - moved.TransformPoint(localPositionToGrab);
        if (body)
        {
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
    }

    // What moves with the hand: the held object's body, else the object itself.
    private Transform GetHeldTransform()
    {
        return HeldTransformOf(grabbingObject);
    }

    private static Transform HeldTransformOf(GameObject target)
    {
        Rigidbody body = target.GetComponentInParent<Rigidbody>();
        return body ? body.transform : target.transform;
    }

    private void OnDestroy()
    {
        ForceUngrab();
    }
}
