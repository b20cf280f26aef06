using UnityEngine;

/// <summary>
/// A hand of a character's ragdoll, which may be barred from grabbing.
/// </summary>
public class PlayerHand : RagdollPart
{
    [SerializeField]
    private bool bAllowedToGrab = true;

    public void SetIsAllowedToGrab(bool bAllowed)
    {
        bAllowedToGrab = bAllowed;
    }

    public bool IsAllowedToGrab()
    {
        return bAllowedToGrab;
    }
}
