// Stand-in for UnityEngine.Random (Unity engine): real math, no rendering.
using System;

namespace UnityEngine
{
    // Xorshift128 as Unity's own generator, seeded as Unity seeds it. Unlike Unity, the start
    // state is a fixed seed (0), and EngineLoop.Reset seeds it so again, so a run is repeatable
    // unless InitState is called.
    public static class Random
    {
        private static uint s0, s1, s2, s3;

        static Random()
        {
            InitState(0);
            EngineLoop.ResetHooks += () => InitState(0);
        }

        public static void InitState(int seed)
        {
            unchecked
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        private static uint NextUInt()
        {
            unchecked
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        // 0..1 inclusive of both ends.
        public static float value => (NextUInt() & 0x007FFFFFu) * (1f / 8388607f);

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return t * minInclusive + (1f - t) * maxInclusive;
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                uint range = (uint)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % range));
            }
            if (minInclusive > maxExclusive)
            {
                uint range = (uint)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % range));
            }
            return minInclusive;
        }

        // A point on the unit sphere: a height, then an angle round the vertical axis; then a
        // distance from the centre whose cube is even, so the points fill the ball evenly.
        public static Vector3 insideUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * (float)Math.PI);
                float r = (float)Math.Sqrt(1f - z * z);
                Vector3 onSphere = new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
                return onSphere * (float)Math.Pow(value, 1.0 / 3.0);
            }
        }

        public static Quaternion rotation
        {
            get
            {
                while (true)
                {
                    Quaternion q = new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sqr = Quaternion.Dot(q, q);
                    if (sqr > 1e-6f && sqr <= 1f)
                    {
                        return Quaternion.Normalize(q);
                    }
                }
            }
        }

        // An opaque colour of a hue, saturation and value each drawn from its range. A colour takes
        // a fourth draw, for the alpha, though here the alpha is always 1.
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            _ = value;
            return Color.HSVToRGB(h, s, v);
        }
    }
}
