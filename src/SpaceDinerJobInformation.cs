/*
 * Carries a plate tally for a diner job: plates succeeded, plates failed, and the player count at
 * the start, sent over the network as three Int32 values in fixed order.
 */
using HawkNetworking;
using HawkNetworking.ExtensionMethods;
using UnityEngine;

internal class SpaceDinerJobInformation : IHawkMessage
{
    public int platesSuccess;
    public int platesFailed;
    public int startingPlayerCount;

    public void Deserialize(HawkNetReader reader)
    {
        platesSuccess = reader.ReadInt32();
        platesFailed = reader.ReadInt32();
        startingPlayerCount = reader.ReadInt32();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(platesSuccess);
        writer.Write(platesFailed);
        writer.Write(startingPlayerCount);
    }
}
