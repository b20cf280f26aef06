/*
 * A network message holding the animation state of a diner customer: two flags and an index, read
 * back in the same order they are written.
 */
using HawkNetworking;
using System;

[Serializable]
struct SpaceDinerJobNPCAnimationData : IHawkMessage
{
    public bool bRanOutOfTime;
    public bool bEatFood;
    public byte ranOutOfTimeIndex;
    
    public void Deserialize(HawkNetReader reader)
    {
        bRanOutOfTime = reader.ReadBoolean();
        bEatFood = reader.ReadBoolean();
        ranOutOfTimeIndex = reader.ReadByte();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(bRanOutOfTime);
        writer.Write(bEatFood);
        writer.Write(ranOutOfTimeIndex);
    }
}
