// Stand-in for the Unity engine, not Unity's code: vectors, rotations, colours, Mathf and Random,
// written from what the game's scripts call.
using System;

namespace UnityEngine
{
    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 up => new Vector3(0, 1, 0);
    }

    public record struct Vector2Int(int x, int y)
    {
        public static Vector2Int operator +(Vector2Int a, Vector2Int b) => new Vector2Int(a.x + b.x, a.y + b.y);
        public override string ToString() => $"({x}, {y})";
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);
        public static Color green => new Color(0, 1, 0, 1);
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        // Degrees, turned about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) {
            float r = MathF.PI / 360, cx = MathF.Cos(x * r), sx = MathF.Sin(x * r), cy = MathF.Cos(y * r), sy = MathF.Sin(y * r),
                cz = MathF.Cos(z * r), sz = MathF.Sin(z * r);
            return new Quaternion(cy * sx * cz + sy * cx * sz, sy * cx * cz - cy * sx * sz, cy * cx * sz - sy * sx * cz, cy * cx * cz + sy * sx * sz);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis) {
            var n = MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            float s = MathF.Sin(angle * MathF.PI / 360) / n;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(angle * MathF.PI / 360));
        }

        // Along the shorter way, normalised; t is clamped to 0..1.
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
            t = Math.Clamp(t, 0, 1);
            var u = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -t : t;
            var q = new Quaternion(a.x * (1 - t) + b.x * u, a.y * (1 - t) + b.y * u, a.z * (1 - t) + b.z * u, a.w * (1 - t) + b.w * u);
            var n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Abs(int value) => Math.Abs(value);
        public static float Sign(float f) => f >= 0 ? 1 : -1;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static System.Random _random = new System.Random();

        /// <summary>
        /// Never reaches 1 here, unlike Unity, whose value includes 1.0; the sequence for a given
        /// InitState seed also differs from Unity's.
        /// </summary>
        public static float value => (float)_random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => minInclusive < maxExclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;
        /// <summary>
        /// Likewise never returns maxInclusive, which Unity's float Range can return.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)_random.NextDouble() * (maxInclusive - minInclusive);
        public static void InitState(int seed) { _random = new System.Random(seed); }
    }
}
