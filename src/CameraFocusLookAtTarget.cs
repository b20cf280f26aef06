using UnityEngine;

/// <summary>
/// Keeps the camera at this transform, turned to look at a target that is set at run time; with
/// no target it looks along this transform.
/// </summary>
public class CameraFocusLookAtTarget : CameraFocus
{
    private Transform target;

    public void SetTarget(Transform target)
    {
        this.target = target;
    }

    public override void UpdateCamera(GameplayCamera camera)
    {
        Vector3 direction = target ? target.position - transform.position : transform.forward;
        Quaternion rotation = direction.sqrMagnitude > 0f ? Quaternion.LookRotation(direction, Vector3.up) : transform.rotation;
        camera.transform.SetPositionAndRotation(transform.position, rotation);
    }
}
