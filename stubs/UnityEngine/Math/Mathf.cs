// Stand-in for UnityEngine.Mathf (Unity engine): real math, no rendering.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / Math.PI);

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        // The largest of the values; 0 for none.
        public static float Max(params float[] values)
        {
            float largest = values.Length > 0 ? values[0] : 0f;
            foreach (float value in values)
            {
                if (value > largest)
                {
                    largest = value;
                }
            }
            return largest;
        }

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        // t of the way from a to b, t held to 0..1.
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        // From angle a towards angle b (degrees) the shorter way round, t of the way.
        public static float LerpAngle(float a, float b, float t)
        {
            float turn = Repeat(b - a, 360f);
            float shorter = turn > 180f ? turn - 360f : turn;
            return a + shorter * Clamp01(t);
        }

        // A step of at most maxDelta towards the target, ending on it.
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return target >= current ? current + maxDelta : current - maxDelta;
        }

        // A critically damped spring of rate k = 2 / smoothTime. Its gap to the target solves
        // g'' + 2k g' + k^2 g = 0, so g(t) = (a + b t) e^(-k t) with a = g(0) and b = g'(0) + k a; it
        // closes in about smoothTime. A gap wider than maxSpeed * smoothTime is taken as that wide,
        // and a step that would cross the target stops on it.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            float time = Max(smoothTime, 0.0001f);
            float k = 2f / time;
            float a = Clamp(current - target, -maxSpeed * time, maxSpeed * time);
            float b = currentVelocity + k * a;
            float e = (float)Math.Exp(-k * deltaTime);
            float gap = (a + b * deltaTime) * e;
            currentVelocity = b * e - k * gap;
            float next = current - a + gap;
            if ((current - target) * (next - target) < 0f)
            {
                currentVelocity = 0f;
                return target;
            }
            return next;
        }

        // Equal but for float rounding: apart by less than a millionth of the larger of the two,
        // or, near zero, by less than a few of the smallest steps a float can take.
        public static bool Approximately(float a, float b)
        {
            float tolerance = Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 8f * float.Epsilon);
            return Math.Abs(a - b) < tolerance;
        }

        // t wrapped into 0..length: t less the whole lengths that fit below it.
        public static float Repeat(float t, float length)
        {
            float wholeLengths = (float)Math.Floor(t / length);
            return Clamp(t - wholeLengths * length, 0f, length);
        }
    }
}
