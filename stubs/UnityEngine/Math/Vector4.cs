// Stand-in for UnityEngine.Vector4 (Unity engine): real math, no rendering.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        // The same direction at length 1; zero for a vector too short to have one.
        public Vector4 normalized
        {
            get
            {
                float length = (float)Math.Sqrt(Dot(this, this));
                return length > 1e-5f ? new Vector4(x / length, y / length, z / length, w / length) : new Vector4();
            }
        }

        public static float Dot(Vector4 a, Vector4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Vector4 operator -(Vector4 a, Vector4 b) => new Vector4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static Vector4 operator *(float d, Vector4 a) => new Vector4(d * a.x, d * a.y, d * a.z, d * a.w);

        // A Vector3 used as a Vector4 gets w = 0.
        public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0f);

        // Two decimals each, as the example prints shader values: "(0.00, 2.00, 1.00, 0.00)".
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2}, {3:F2})", x, y, z, w);
    }
}
