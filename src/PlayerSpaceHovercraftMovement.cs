using HawkNetworking;
using UnityEngine;

/// <summary>
/// Drives a hovercraft on the server while it is enabled: the throttle pushes along its nose and
/// the steer input drifts it sideways.
/// </summary>
public class PlayerSpaceHovercraftMovement : HawkNetworkSubBehaviour
{
    [SerializeField]
    private float acceleration = 10f;

    [SerializeField]
    private float sideAcceleration = 5f;

    private void FixedUpdate()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        PlayerVehicle playerVehicle = GetComponent<PlayerVehicle>();
        PlayerSpaceHovercraftInput hovercraftInput = GetComponent<PlayerSpaceHovercraftInput>();
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (!playerVehicle || !playerVehicle.IsVehicleEnabled() || !hovercraftInput || !rigidbody)
        {
            return;
        }

        SpaceHovercraftInput input = hovercraftInput.GetLatestInput();
        rigidbody.AddForce(transform.forward * (input.acceleration * acceleration), ForceMode.Acceleration);
        rigidbody.AddForce(transform.right * (input.sideMovement * sideAcceleration), ForceMode.Acceleration);
    }
}
