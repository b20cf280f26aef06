/*
 * Network message carrying one unsigned 32-bit money amount.
 */
using HawkNetworking;

internal class AsteroidMiningJobInformation : IHawkMessage
{
	public uint money;

	public void Deserialize(HawkNetReader reader)
	{
		money = reader.ReadUInt32();
	}

	public void Serialize(HawkNetWriter writer)
	{
		writer.Write(money);
	}
}
