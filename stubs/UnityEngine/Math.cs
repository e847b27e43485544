// Stand-in for Unity's math types (the engine is not to be had here): Unity's names, with plain
// vector and quaternion math of this project's own.
using System;

namespace UnityEngine {
    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized { get {
            float m = magnitude;
            return m > 1e-5f ? this * (1f / m) : zero;
        } }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Quaternion {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v) {
            // v + 2w(u×v) + 2u×(u×v), u being the vector part
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
        public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
            Vector3 a = from.normalized, b = to.normalized;
            float d = Vector3.Dot(a, b);
            if(d < -0.999999f) {
                // 逆向き: a に垂直な軸で半回転
                Vector3 axis = Vector3.Cross(a, new Vector3(1f, 0f, 0f));
                if(axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(a, new Vector3(0f, 1f, 0f));
                axis = axis.normalized;
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }
            Vector3 c = Vector3.Cross(a, b);
            var q = new Quaternion(c.x, c.y, c.z, 1f + d);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
        // 二つの回転の間の角度（度）
        public static float Angle(Quaternion a, Quaternion b) {
            float d = Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
            // Unlike Unity, near-equal rotations are not snapped to 0, so float noise can give a
            // small nonzero angle.
            return (float)(Math.Acos(Math.Min(d, 1f)) * 2.0 * 180.0 / Math.PI);
        }
    }

    public static class Mathf {
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Exp(float f) => (float)Math.Exp(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random {
        private static readonly System.Random rng = new System.Random();
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// Unlike Unity's float Random.Range, which can return max, NextDouble never reaches 1, so
        /// max is never returned; the generator is also System.Random, not Unity's.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug {
        /// <summary>
        /// Writes to the console rather than to Unity's log, so warnings can be captured from
        /// Console.Out.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute {
        public int order { get; }
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
    }
}
