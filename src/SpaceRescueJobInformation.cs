/*
 * Snapshot of a rescue job's progress: the state, three progress counters each paired with its
 * total, and an undocking flag. Serialize and Deserialize use the same fixed order of eight
 * fields, each counter one byte.
 */
using HawkNetworking;

class SpaceRescueJobInformation : IHawkMessage
{
    public SpaceRescueJobState jobState;
    
    public byte flamesCount;
    public byte flamesCountOutOf;

    public byte wobbliesCount;
    public byte wobbliesCountOutOf;
    
    public byte returnPowerToShip;
    public byte returnPowerToShipOutOf;
    
    public bool bTriggeredUndocking;

    public void Deserialize(HawkNetReader reader)
    {
        // The state travels as a single byte, so enum values must lie between 0 and 255.
        jobState = (SpaceRescueJobState)reader.ReadByte();
        flamesCount = reader.ReadByte();
        flamesCountOutOf = reader.ReadByte();
        wobbliesCount = reader.ReadByte();
        wobbliesCountOutOf = reader.ReadByte();
        returnPowerToShip = reader.ReadByte();
        returnPowerToShipOutOf = reader.ReadByte();
        bTriggeredUndocking = reader.ReadBoolean();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write((byte)jobState);
        writer.Write(flamesCount);
        writer.Write(flamesCountOutOf);
        writer.Write(wobbliesCount);
        writer.Write(wobbliesCountOutOf);
        writer.Write(returnPowerToShip);
        writer.Write(returnPowerToShipOutOf);
        writer.Write(bTriggeredUndocking);
    }
}
