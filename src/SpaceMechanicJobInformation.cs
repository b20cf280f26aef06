/*
 * Network message carrying two ship counts, written and read as two Int32 values in the same
 * order.
 */
using HawkNetworking;

internal class SpaceMechanicJobInformation : IHawkMessage
{
	public int completedShips;

	public int outOfShips;

	public void Deserialize(HawkNetReader reader)
	{
		completedShips = reader.ReadInt32();
		outOfShips = reader.ReadInt32();
	}

	public void Serialize(HawkNetWriter writer)
	{
		writer.Write(completedShips);
		writer.Write(outOfShips);
	}
}
