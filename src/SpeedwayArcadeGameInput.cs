/*
 * Carries two left and right input flags as a network message, written as two booleans that
 * Deserialize reads back in the same order.
 */
using HawkNetworking;

internal struct SpeedwayArcadeGameInput : IHawkMessage
{
    public bool bLeft;
    public bool bRight;

    public void Deserialize(HawkNetReader reader)
    {
        bLeft = reader.ReadBoolean();
        bRight = reader.ReadBoolean();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(bLeft);
        writer.Write(bRight);
    }
}
