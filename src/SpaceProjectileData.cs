/*
 * Network message carrying a projectile's position, rotation and velocity; Serialize and
 * Deserialize must keep the same field order, with rotation written in high-compression quaternion
 * form.
 */
using BitStream;
using FMODUnity;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

struct SpaceProjectileData : IHawkMessage
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 velocity;
    
    public void Deserialize(HawkNetReader reader)
    {
        position = reader.ReadVector3();
        rotation = reader.ReadCompressedQuaternion(NetworkCrusherCompression.High);
        velocity = reader.ReadVector3();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.Write(position);
        writer.WriteCompressedQuaternion(NetworkCrusherCompression.High, rotation);
        writer.Write(velocity);
    }
}
