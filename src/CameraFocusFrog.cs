using UnityEngine;

/// <summary>
/// An orbit camera round something small on the ground: look input turns it (pitch held within
/// ±80 degrees) and it sits distance behind this transform, looking at it.
/// </summary>
public class CameraFocusFrog : CameraFocus
{
    [SerializeField]
    private float distance = 4f;

    [SerializeField]
    private float targetHeight = 0.5f;

    private Vector3 rotationEulers = new Vector3(15f, 0f, 0f);

    public override void OnFocus(GameplayCamera camera)
    {
        base.OnFocus(camera);

        rotationEulers.y = transform.rotation.eulerAngles.y;
    }

    public override void UpdateCamera(GameplayCamera camera)
    {
        rotationEulers.x = Mathf.Clamp(rotationEulers.x - camera.GetAxisDeltaY() * rotationSpeed, -80f, 80f);
        rotationEulers.y = HawkMathUtils.Clamp0360(rotationEulers.y + camera.GetAxisDeltaX() * rotationSpeed);

        Vector3 target = transform.position + Vector3.up * targetHeight;
        Quaternion rotation = Quaternion.Euler(rotationEulers.x, rotationEulers.y, 0f);
        Vector3 cameraPosition = target - rotation * Vector3.forward * distance;
        HandleCollision(camera, target, out _, ref cameraPosition);
        camera.transform.SetPositionAndRotation(cameraPosition, rotation);
    }

    /// <summary>
    /// x is the pitch and y the yaw the camera looks along.
    /// </summary>
    public Vector3 GetRotationEulers()
    {
        return rotationEulers;
    }
}
