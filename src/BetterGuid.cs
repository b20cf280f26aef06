/*
 * Stores a GUID as text so that Unity can serialize it. Every comparison, hash and ToString parses
 * that text back into a Guid.
 */
using System;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// A GUID that serializes as its string, so a scene can hold it; converts to and from System.Guid.
    /// default is Guid.Empty.
    /// </summary>
    [Serializable]
    public struct BetterGuid : IEquatable<BetterGuid>
    {
        [SerializeField] private string guidStr;

        public BetterGuid(Guid guid)
        {
            guidStr = guid == Guid.Empty ? null : guid.ToString();
        }

        public Guid ToGuid()
        {
            // A null, empty or malformed string reads back as Guid.Empty. So default(BetterGuid)
            // and a BetterGuid built from Guid.Empty, which stores null, compare equal and hash
            // alike.
            return Guid.TryParse(guidStr, out var guid) ? guid : Guid.Empty;
        }

        public static implicit operator BetterGuid(Guid guid)
        {
            return new BetterGuid(guid);
        }

        public static implicit operator Guid(BetterGuid betterGuid)
        {
            return betterGuid.ToGuid();
        }

        public bool Equals(BetterGuid other)
        {
            return ToGuid() == other.ToGuid();
        }

        public override bool Equals(object obj)
        {
            return obj is BetterGuid other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ToGuid().GetHashCode();
        }

        public override string ToString()
        {
            return ToGuid().ToString();
        }
    }
}
