// Stand-in for the Unity engine's Unity.Mathematics: only what src/ calls.
using System;

namespace Unity.Mathematics
{
    public struct bool2
    {
        public bool x;
        public bool y;

        public bool2(bool x, bool y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public static readonly int2 zero = new int2(0, 0);

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);

        public bool Equals(int2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is int2 other && Equals(other);
        /// <summary>
        /// This stub hashes with HashCode.Combine, which varies between runs, while Unity's int2
        /// uses its own fixed math.hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
    }

    public static class math
    {
        public const float INFINITY = float.PositiveInfinity;

        public static bool all(bool2 b) => b.x && b.y;
        public static bool any(int2 v) => v.x != 0 || v.y != 0;
        public static int abs(int v) => Math.Abs(v);
        public static int min(int a, int b) => Math.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static int clamp(int v, int lo, int hi) => Math.Max(lo, Math.Min(hi, v));
        public static float ceil(float v) => MathF.Ceiling(v);
        public static float floor(float v) => MathF.Floor(v);
        public static float round(float v) => MathF.Round(v);
        public static float sqrt(float v) => MathF.Sqrt(v);
        public static bool isinf(float v) => float.IsInfinity(v);
    }
}
