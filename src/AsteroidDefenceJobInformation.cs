/*
 * Network message for job health and wave number; it starts at 100 and -1 until Deserialize
 * overwrites both.
 */
using HawkNetworking;

internal class AsteroidDefenceJobInformation : IHawkMessage
{
	public short health = 100;
	public sbyte waveNumber = -1;

	public void Deserialize(HawkNetReader reader)
	{
		health = reader.ReadInt16();
		waveNumber = reader.ReadSByte();
	}

	public void Serialize(HawkNetWriter writer)
	{
		writer.Write(health);
		writer.Write(waveNumber);
	}
}
