/*
 * Network message with an asteroid's position and velocity; Deserialize must read the two vectors
 * in the order Serialize writes them.
 */
using UnityEngine;

public struct AsteroidDefenceAsteroidSync : HawkNetworking.IHawkMessage
{
	public Vector3 position, velocity;

	public void Deserialize(HawkNetworking.HawkNetReader reader)
	{
		position = reader.ReadVector3();
		velocity = reader.ReadVector3();
	}

	public void Serialize(HawkNetworking.HawkNetWriter writer)
	{
		writer.Write(position);
		writer.Write(velocity);
	}
}
