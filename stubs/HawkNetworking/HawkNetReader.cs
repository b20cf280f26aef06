// Stand-in for HawkNetworking.HawkNetReader (the game's networking library): reads back, in order,
// the bytes that HawkNetWriter wrote.
using System;
using System.IO;
using BitStream;
using UnityEngine;

namespace HawkNetworking
{
    public class HawkNetReader
    {
        readonly BinaryReader reader;

        public HawkNetReader(byte[] bytes)
        {
            reader = new BinaryReader(new MemoryStream(bytes ?? Array.Empty<byte>(), false));
        }

        public bool ReadBoolean() => reader.ReadBoolean();
        public byte ReadByte() => reader.ReadByte();
        public sbyte ReadSByte() => reader.ReadSByte();
        public short ReadInt16() => reader.ReadInt16();
        public int ReadInt32() => reader.ReadInt32();
        public uint ReadUInt32() => reader.ReadUInt32();
        public ulong ReadUInt64() => reader.ReadUInt64();
        public float ReadSingle() => reader.ReadSingle();
        public Guid ReadGUID() => new Guid(reader.ReadBytes(16));
        public string ReadString() => reader.ReadString();
        public Color ReadColor() => new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public Quaternion ReadQuaternion() => new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

        public byte[] ReadBytesAndSize()
        {
            int length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }

        public float ReadCompressedSingleInput() => reader.ReadSByte() / 127f;

        public float ReadCompressedAngle() => reader.ReadUInt16() * 360f / 65536f;

        public Quaternion ReadCompressedQuaternion(NetworkCrusherCompression compression)
        {
            float x = reader.ReadInt16(), y = reader.ReadInt16(), z = reader.ReadInt16(), w = reader.ReadInt16();
            return Quaternion.Normalize(new Quaternion(x / short.MaxValue, y / short.MaxValue, z / short.MaxValue, w / short.MaxValue));
        }

        // A message sent as its bytes (SerializeNonAlloc).
        public T ReadSubHawkMessage<T>() where T : IHawkMessage, new() => ReadBytesAndSize().Deserialize<T>();
    }
}
