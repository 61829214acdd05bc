// Stand-in for the Unity engine: the value types and math the scripts use.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static float Distance(Vector3 a, Vector3 b)
        {
            return MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        /// <summary>
        /// Prints at most three decimals with trailing zeros dropped, as in (1, 1.6, 2.032); Unity
        /// prints a fixed number of decimals.
        /// </summary>
        public override string ToString() => $"({x:0.###}, {y:0.###}, {z:0.###})";
    }

    /// <summary>Nothing multiplies quaternions, so the Euler angles are all it keeps.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles { get; private set; }

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        }

        internal static float Wrap(float angle) => (angle % 360 + 360) % 360;
    }

    public struct Bounds
    {
        public Vector3 size { get; set; }
    }

    public struct Color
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

        public static Color gray => new Color(.5f, .5f, .5f, 1);

        public static Color white => new Color(1, 1, 1, 1);

        public static Color black => new Color(0, 0, 0, 1);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            // Channels are not clamped here, so a channel above 1 gives more than two hex digits;
            // Unity clamps each channel first.
            return string.Concat(Array.ConvertAll(new[] { color.r, color.g, color.b, color.a }, channel => ((int)MathF.Round(channel * 255)).ToString("X2")));
        }
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => MathF.Pow(f, p);

        public static int Min(int a, int b) => Math.Min(a, b);

        public static float Abs(float f) => Math.Abs(f);

        public static float Round(float f) => MathF.Round(f);

        /// <summary>The shortest turn from current to target, within -180..180 degrees.</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = Quaternion.Wrap(target - current);
            return delta > 180 ? delta - 360 : delta;
        }
    }
}
