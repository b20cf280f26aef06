// Stand-in for UnityEngine.Color (Unity engine): real math, no rendering.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        // A warm yellow: 235 of 255 green and 4 of 255 blue.
        public static Color yellow => new Color(1f, 235f / 255f, 4f / 255f);
        public static Color cyan => new Color(0f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);

        // t of the way from a to b in every channel, t held to 0..1.
        public static Color Lerp(Color a, Color b, float t)
        {
            return new Color(Mathf.Lerp(a.r, b.r, t), Mathf.Lerp(a.g, b.g, t), Mathf.Lerp(a.b, b.b, t), Mathf.Lerp(a.a, b.a, t));
        }

        // Hue, saturation and value to an opaque colour. The hue (0..1) goes once round the six
        // sectors red, yellow, green, cyan, blue, magenta; in each, one channel is at the value, one
        // at the value less the saturation, and the third rises or falls between them.
        public static Color HSVToRGB(float H, float S, float V)
        {
            float turn = H * 6f;
            float sector = (float)Math.Floor(turn);
            float along = turn - sector;
            float high = V;
            float low = V * (1f - S);
            float falling = V * (1f - S * along);
            float rising = V * (1f - S * (1f - along));
            switch (((int)sector % 6 + 6) % 6)
            {
                case 0: return new Color(high, rising, low);
                case 1: return new Color(falling, high, low);
                case 2: return new Color(low, high, rising);
                case 3: return new Color(low, falling, high);
                case 4: return new Color(rising, low, high);
                default: return new Color(high, low, falling);
            }
        }

        // The way back: the value is the largest channel, the saturation how far the smallest falls
        // below it, and the hue which sector the colour is in and how far along.
        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float r = rgbColor.r, g = rgbColor.g, b = rgbColor.b;
            float high = Math.Max(r, Math.Max(g, b));
            float spread = high - Math.Min(r, Math.Min(g, b));
            V = high;
            if (spread == 0f || high == 0f)
            {
                S = 0f;
                H = 0f;
                return;
            }
            S = spread / high;
            if (b > g && b > r)
            {
                H = 4f + (r - g) / spread;
            }
            else if (g > r)
            {
                H = 2f + (b - r) / spread;
            }
            else
            {
                H = (g - b) / spread;
            }
            H /= 6f;
            if (H < 0f)
            {
                H += 1f;
            }
        }

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);

        // Three decimals each, as the example prints colours: "RGBA(1.000, 0.500, 0.000, 1.000)".
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }
}
