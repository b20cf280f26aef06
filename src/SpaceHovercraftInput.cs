/*
 * Per-step hovercraft input, sent over the network in compressed form.
 */
using System;
using HawkNetworking;

[Serializable]
public struct SpaceHovercraftInput : IInput, IHawkMessage
{
    public float acceleration;
    public float cameraX;
    public float cameraY;
    public float sideMovement;

    /// <summary>
    /// Clears only acceleration; the camera angles and side movement keep their values.
    /// </summary>
    public void ResetInput()
    {
        acceleration = 0f;
    }

    /// <summary>
    /// Fields are read in the order Serialize writes them; changing one order without the other
    /// misaligns every field.
    /// </summary>
    public void Deserialize(HawkNetReader reader)
    {
        acceleration = reader.ReadCompressedSingleInput();
        cameraX = reader.ReadCompressedAngle();
        cameraY = reader.ReadCompressedAngle();
        sideMovement = reader.ReadCompressedSingleInput();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.WriteCompressedInput(acceleration);
        writer.WriteCompressedAngle(cameraX);
        writer.WriteCompressedAngle(cameraY);
        writer.WriteCompressedInput(sideMovement);
    }
}
