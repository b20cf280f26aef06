using HawkNetworking;

/// <summary>
/// One frame of a ship's input: throttle, boost and the heading the camera looks along. Field
/// order in Serialize must match Deserialize.
/// </summary>
public struct SpaceShipInput : IInput
{
    public float acceleration;
    public float cameraX;
    public float cameraY;
    public bool bBoost;

    /// <summary>
    /// The heading is kept, so a reset ship still turns toward where the camera last looked.
    /// </summary>
    public void ResetInput()
    {
        acceleration = 0f;
        bBoost = false;
    }

    public void Deserialize(HawkNetReader reader)
    {
        acceleration = reader.ReadCompressedSingleInput();
        cameraX = reader.ReadCompressedAngle();
        cameraY = reader.ReadCompressedAngle();
        bBoost = reader.ReadBoolean();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.WriteCompressedInput(acceleration);
        writer.WriteCompressedAngle(cameraX);
        writer.WriteCompressedAngle(cameraY);
        writer.Write(bBoost);
    }
}
