/*
 * Network message holding one float speed, written and read as a single-precision value.
 */
using HawkNetworking;

internal class SpeedwayArcadeGameSpeedPacket : IHawkMessage
{
    public float speed;
    
    public void Deserialize(HawkNetReader reader)
    {
        speed = reader.ReadSingle();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(speed);
    }   
}
