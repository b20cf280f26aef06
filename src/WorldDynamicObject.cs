using UnityEngine;

/// <summary>
/// A prop placed in the world. While it is the original it keeps its place stocked: once it is
/// taken for good (ForceReplacement), a copy of it is spawned where it was placed and this one is
/// an ordinary prop from then on.
/// </summary>
public class WorldDynamicObject : DynamicObject
{
    private bool bOriginal = true;
    private bool bAllowedSceneChanged = true;
    private Vector3 originalPosition;
    private Quaternion originalRotation;

    protected override void Awake()
    {
        base.Awake();

        originalPosition = transform.position;
        originalRotation = transform.rotation;
    }

    public bool IsOrignalObject()
    {
        return bOriginal;
    }

    public void ForceReplacement()
    {
        if (!bOriginal)
            return;

        bOriginal = false;
        Instantiate(gameObject, originalPosition, originalRotation);
    }

    /// <summary>
    /// Brings the prop up to date after it was moved at once (a teleport): its body wakes.
    /// </summary>
    public void ManagerUpdate()
    {
        if (GetRigidbody())
            GetRigidbody().WakeUp();
    }

    /// <summary>
    /// Whether the prop may be carried into another scene.
    /// </summary>
    public void SetAllowedSceneChanged(bool bAllowed)
    {
        bAllowedSceneChanged = bAllowed;
    }
}
