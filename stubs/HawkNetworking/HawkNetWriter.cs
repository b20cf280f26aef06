// Stand-in for HawkNetworking.HawkNetWriter (the game's networking library): writes an RPC's
// arguments or a message into real bytes, in the order given, for HawkNetReader to read back.
using System;
using System.IO;
using BitStream;
using UnityEngine;

namespace HawkNetworking
{
    public class HawkNetWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public HawkNetWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public byte[] ToArray()
        {
            writer.Flush();
            return stream.ToArray();
        }

        public void Write(bool value) => writer.Write(value);
        public void Write(byte value) => writer.Write(value);
        public void Write(sbyte value) => writer.Write(value);
        public void Write(short value) => writer.Write(value);
        public void Write(ushort value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(long value) => writer.Write(value);
        public void Write(ulong value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(double value) => writer.Write(value);
        public void Write(string value) => writer.Write(value ?? "");
        public void Write(Guid value) => writer.Write(value.ToByteArray());

        public void Write(Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public void Write(Quaternion value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
            writer.Write(value.w);
        }

        public void Write(Color value)
        {
            writer.Write(value.r);
            writer.Write(value.g);
            writer.Write(value.b);
            writer.Write(value.a);
        }

        // The length, then the bytes; null is written as length -1.
        public void WriteBytesAndSize(byte[] value)
        {
            if (value == null)
            {
                writer.Write(-1);
                return;
            }

            writer.Write(value.Length);
            writer.Write(value);
        }

        // An input axis in [-1, 1], in one byte.
        public void WriteCompressedInput(float value) => writer.Write((sbyte)Mathf.RoundToInt(Mathf.Clamp(value, -1f, 1f) * 127f));

        // An angle in degrees, in two bytes; it reads back in [0, 360).
        public void WriteCompressedAngle(float angle) => writer.Write((ushort)(Mathf.RoundToInt(Mathf.Repeat(angle, 360f) / 360f * 65536f) & 0xFFFF));

        // Each component of the normalized rotation in two bytes.
        public void WriteCompressedQuaternion(NetworkCrusherCompression compression, Quaternion value)
        {
            var q = value.normalized;
            foreach (float c in new[] { q.x, q.y, q.z, q.w })
                writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(c, -1f, 1f) * short.MaxValue));
        }

        // One SendRPC argument, by its type.
        internal void WriteArgument(object value)
        {
            switch (value)
            {
                case bool v: Write(v); break;
                case byte v: Write(v); break;
                case sbyte v: Write(v); break;
                case short v: Write(v); break;
                case ushort v: Write(v); break;
                case int v: Write(v); break;
                case uint v: Write(v); break;
                case long v: Write(v); break;
                case ulong v: Write(v); break;
                case float v: Write(v); break;
                case double v: Write(v); break;
                case string v: Write(v); break;
                case Guid v: Write(v); break;
                case Vector3 v: Write(v); break;
                case Quaternion v: Write(v); break;
                case Color v: Write(v); break;
                case byte[] v: WriteBytesAndSize(v); break;
                case Enum v: WriteArgument(Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()))); break;
                default:
                    throw new ArgumentException($"HawkNetWriter cannot write an RPC argument of type {value?.GetType().Name ?? "null"}.");
            }
        }
    }
}
