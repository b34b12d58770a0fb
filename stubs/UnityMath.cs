// Stand-in for the Unity engine's math types (Vector2, Vector3, Quaternion, Color, Mathf, Random,
// AnimationCurve): only the members the scripts call, worked out with System.Numerics.
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>
    /// As a record struct, == here is exact, whereas Unity's Vector2 == treats vectors less than
    /// about 1e-5 apart as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 V => new N.Vector3(x, y, z);

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public float magnitude => V.Length();
        public float sqrMagnitude => V.LengthSquared();
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.V + b.V);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.V - b.V);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.V * f);
        public static Vector3 operator *(float f, Vector3 v) => v * f;
        public static Vector3 operator /(Vector3 v, float f) => new Vector3(v.V / f);
        // As in the engine, vectors closer than 1e-5 compare equal.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => V.GetHashCode();
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(N.Vector3.Cross(a.V, b.V));
        public static float Angle(Vector3 a, Vector3 b)
        {
            float d = a.magnitude * b.magnitude;
            return d < 1e-15f ? 0 : System.MathF.Acos(System.Math.Clamp(N.Vector3.Dot(a.V, b.V) / d, -1, 1)) * Mathf.Rad2Deg;
        }
        public static Vector3 MoveTowards(Vector3 from, Vector3 to, float maxStep)
        {
            Vector3 d = to - from;
            return d.magnitude <= maxStep ? to : from + d / d.magnitude * maxStep;
        }
    }

    public struct Quaternion
    {
        internal N.Quaternion q;
        internal Quaternion(N.Quaternion q) { this.q = q; }
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        static N.Quaternion Axis(float x, float y, float z, float deg) => N.Quaternion.CreateFromAxisAngle(new N.Vector3(x, y, z), deg * Mathf.Deg2Rad);
        // The engine turns about z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => new Quaternion(Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z));
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        public static Quaternion AngleAxis(float deg, Vector3 axis) => new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.normalized.V, deg * Mathf.Deg2Rad));
        // Turns forward onto the direction with world up kept up.
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return Euler(-System.MathF.Asin(System.Math.Clamp(f.y, -1, 1)) * Mathf.Rad2Deg, System.MathF.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0);
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
        public static Quaternion Inverse(Quaternion r) => new Quaternion(N.Quaternion.Inverse(r.q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => new Vector3(N.Vector3.Transform(v.V, r.q));
    }

    /// <summary>
    /// == here is exact, whereas Unity compares colours approximately, as Vector4 values.
    /// </summary>
    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color cyan => new Color(0, 1, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180f / System.MathF.PI;
        public const float Deg2Rad = System.MathF.PI / 180f;
        public static float Abs(float f) => System.MathF.Abs(f);
        public static float Max(float a, float b) => System.MathF.Max(a, b);
        public static float Atan2(float y, float x) => System.MathF.Atan2(y, x);
        public static int CeilToInt(float f) => (int)System.MathF.Ceiling(f);
        public static float Clamp01(float f) => System.Math.Clamp(f, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float MoveTowards(float from, float to, float maxStep) => Abs(to - from) <= maxStep ? to : from + System.MathF.Sign(to - from) * maxStep;
        public static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        /// <summary>
        /// NextDouble never returns 1, so max itself is never produced, while Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        public static Vector3 insideUnitSphere => onUnitSphere * System.MathF.Cbrt((float)rng.NextDouble());
        public static Vector2 insideUnitCircle
        {
            get { Vector3 v = new Vector3(Range(-1f, 1f), 0, Range(-1f, 1f)); return v.sqrMagnitude <= 1 ? new Vector2(v.x, v.z) : insideUnitCircle; }
        }
        public static Vector3 onUnitSphere
        {
            get { Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); return v.sqrMagnitude is > 1e-4f and <= 1 ? v.normalized : onUnitSphere; }
        }
    }

    public class AnimationCurve
    {
        float t0, v0, t1, v1;
        // Flat tangents at both keys: a smoothstep from (t0, v0) to (t1, v1).
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve { t0 = t0, v0 = v0, t1 = t1, v1 = v1 };
        public float Evaluate(float t)
        {
            float u = Mathf.Clamp01((t - t0) / (t1 - t0));
            return v0 + (v1 - v0) * u * u * (3 - 2 * u);
        }
    }
}
