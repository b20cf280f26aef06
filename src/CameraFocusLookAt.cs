using UnityEngine;

/// <summary>
/// Keeps the camera where it is and turns it to look at this transform.
/// </summary>
public class CameraFocusLookAt : CameraFocus
{
    [SerializeField]
    private float lookSpeed = 5f;

    public override void UpdateCamera(GameplayCamera camera)
    {
        Vector3 direction = transform.position - camera.transform.position;
        if (direction.sqrMagnitude > 0f)
        {
            Quaternion lookRotation = Quaternion.LookRotation(direction, Vector3.up);
            camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, lookRotation, lookSpeed * Time.deltaTime);
        }
    }
}
