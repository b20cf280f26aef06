using System.Linq;
using UnityEngine;

/// <summary>
/// A character's body, on its hip: the ragdoll parts under named bones (Chest, Head, the hands and
/// the feet). A body without them gets them built when it wakes.
/// </summary>
public class PlayerBody : MonoBehaviour
{
    [SerializeField]
    private RagdollPart head;

    [SerializeField]
    private RagdollHandJoint leftHand;

    [SerializeField]
    private RagdollHandJoint rightHand;

    [SerializeField]
    private RagdollFoot leftFoot;

    [SerializeField]
    private RagdollFoot rightFoot;

    private RagdollPart[] ragdollParts;

    private void Awake()
    {
        if (!head)
        {
            Transform chest = AddBone("Chest", transform, new Vector3(0f, 0.4f, 0f));
            head = AddBone("Head", chest, new Vector3(0f, 0.5f, 0f)).gameObject.AddComponent<RagdollPart>();
            leftHand = AddBone("LeftHand", chest, new Vector3(-0.45f, 0f, 0.2f)).gameObject.AddComponent<RagdollHandJoint>();
            leftHand.SetActionNames("Character_Grab_Left", "Character_Point_Left");
            rightHand = AddBone("RightHand", chest, new Vector3(0.45f, 0f, 0.2f)).gameObject.AddComponent<RagdollHandJoint>();
            rightHand.SetActionNames("Character_Grab_Right", "Character_Point_Right");
            leftFoot = AddBone("LeftFoot", transform, new Vector3(-0.15f, -1f, 0f)).gameObject.AddComponent<RagdollFoot>();
            rightFoot = AddBone("RightFoot", transform, new Vector3(0.15f, -1f, 0f)).gameObject.AddComponent<RagdollFoot>();
        }
    }

    private static Transform AddBone(string name, Transform parent, Vector3 localPosition)
    {
        Transform bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        bone.localPosition = localPosition;
        return bone;
    }

    public PlayerCharacter GetPlayerCharacter()
    {
        return GetComponentInParent<PlayerCharacter>();
    }

    public RagdollPart GetHead()
    {
        return head;
    }

    public RagdollHandJoint GetLeftHand()
    {
        return leftHand;
    }

    public RagdollHandJoint GetRightHand()
    {
        return rightHand;
    }

    public RagdollFoot GetLeftFoot()
    {
        return leftFoot;
    }

    public RagdollFoot GetRightFoot()
    {
        return rightFoot;
    }

    public RagdollPart[] GetRagdollParts()
    {
        if (ragdollParts == null)
        {
            // One part for each body: the parts here share the hip's Rigidbody, and a push or move
            // through every part must land once.
            ragdollParts = GetComponentsInChildren<RagdollPart>().GroupBy(part => part.GetRigidbody()).Select(parts => parts.First()).ToArray();
        }

        return ragdollParts;
    }

    /// <summary>
    /// Both hands let go of whatever they hold.
    /// </summary>
    public void ForceLetGoEverything()
    {
        if (leftHand)
        {
            leftHand.ForceUngrab();
        }

        if (rightHand)
        {
            rightHand.ForceUngrab();
        }
    }
}
