using UnityEngine;

/// <summary>
/// One part of a character's ragdoll (head, hands, feet). The parts move with the body's one
/// Rigidbody, so forces on a part push the whole character.
/// </summary>
public class RagdollPart : MonoBehaviour
{
    public Rigidbody GetRigidbody()
    {
        return GetComponentInParent<Rigidbody>();
    }
}
