/*
 * Network message carrying an ore prefab GUID plus money and total amounts, sent as a GUID
 * followed by two 16-bit integers.
 */
using System;
using HawkNetworking;

internal struct AsteroidJobDataSuccessOre : IHawkMessage
{
	public Guid oreDynamicObjectPrefabGuid;

	public int money;

	public int total;

	public void Deserialize(HawkNetReader reader)
	{
		oreDynamicObjectPrefabGuid = reader.ReadGUID();
		money = reader.ReadInt16();
		total = reader.ReadInt16();
	}

	public void Serialize(HawkNetWriter writer)
	{
		writer.Write(oreDynamicObjectPrefabGuid);
		// Both counts travel as 16-bit values and must fit -32768..32767 to read back unchanged.
		writer.Write((short)money);
		writer.Write((short)total);
	}
}
