using Rewired;

/// <summary>
/// A hovercraft's driver input: "VehicleAccelerate" is the throttle and "VehicleSteer" the sideways
/// drift; the heading is the hovercraft's own.
/// </summary>
public class PlayerSpaceHovercraftInput : PlayerVehicleInput<SpaceHovercraftInput>
{
    protected override SpaceHovercraftInput ReadInput(Player player)
    {
        SpaceHovercraftInput input = default;
        input.acceleration = player.GetAxis("VehicleAccelerate");
        input.sideMovement = player.GetAxis("VehicleSteer");
        input.cameraX = transform.rotation.eulerAngles.x;
        input.cameraY = transform.rotation.eulerAngles.y;
        return input;
    }
}
