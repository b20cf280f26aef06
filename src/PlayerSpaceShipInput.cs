using Rewired;
using UnityEngine;

/// <summary>
/// A ship's driver input: "VehicleAccelerate" is the throttle, "VehicleBoost" the boost, and the
/// ship's chase camera gives the heading (the ship's own heading without one).
/// </summary>
public class PlayerSpaceShipInput : PlayerVehicleInput<SpaceShipInput>
{
    /// <summary>
    /// The chase camera rests this far above the ship's nose (SpaceCameraFocusShip.SetToForward),
    /// so a camera at rest flies the ship level.
    /// </summary>
    private const float CameraRestPitch = 20f;

    private SpaceCameraFocusShip cameraFocus;

    protected override SpaceShipInput ReadInput(Player player)
    {
        if (!cameraFocus)
        {
            cameraFocus = GetComponentInChildren<SpaceCameraFocusShip>();
        }

        Vector3 heading = cameraFocus ? cameraFocus.GetRotationEulers() - new Vector3(CameraRestPitch, 0f, 0f) : transform.rotation.eulerAngles;

        SpaceShipInput input = default;
        input.acceleration = player.GetAxis("VehicleAccelerate");
        input.bBoost = player.GetButton("VehicleBoost");
        input.cameraX = heading.x;
        input.cameraY = heading.y;
        return input;
    }
}
