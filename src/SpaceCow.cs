/*
 * Turns gravity on for a grabbable cow whenever a hand grabs it. Release does nothing, so gravity
 * stays on.
 */
using UnityEngine;
using ModWobblyLife;

internal class SpaceCow : MonoBehaviour, IGrabInteract, IModGrabbable
{
    public void OnPlayerArmGrab(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        Rigidbody component = GetComponent<Rigidbody>();
        if (component)
        {
            component.useGravity = true;
        }
    }

    public void OnPlayerArmRelease(PlayerCharacter character, RagdollHandJoint handJoint)
    {
    }

    public bool IsGrabbable()
    {
        return true;
    }
}
