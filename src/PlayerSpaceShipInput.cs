using Rewired;
using UnityEngine;

/// <summary>
/// A ship's driver input: "VehicleAccelerate" is the throttle, "VehicleBoost" the boost, and the
/// ship's chase camera gives the heading (the ship's own heading without one).
/// </summary>
public class PlayerSpaceShipInput : PlayerVehicleInput<SpaceShipInput>
{
    private SpaceCameraFocusShip cameraFocus;

    protected override SpaceShipInput ReadInput(Player player)
    {
        if (!cameraFocus)
        {
            cameraFocus = GetComponentInChildren<SpaceCameraFocusShip>();
        }

        Vector3 heading = cameraFocus ? cameraFocus.GetRotationEulers() : transform.rotation.eulerAngles;

        SpaceShipInput input = default;
        input.acceleration = player.GetAxis("VehicleAccelerate");
        input.bBoost = player.GetButton("VehicleBoost");
        input.cameraX = heading.x;
        input.cameraY = heading.y;
        return input;
    }
}
