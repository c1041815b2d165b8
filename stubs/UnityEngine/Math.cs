// Stand-in for the Unity engine: vectors, quaternions, colours, curves and the math helpers, as the engine defines them.
using System;
using F = System.MathF;

#pragma warning disable CS0660, CS0661

namespace UnityEngine;

[Serializable]
public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => default;
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 down => new Vector3(0f, -1f, 0f);
    public static Vector3 right => new Vector3(1f, 0f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => F.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
    public void Normalize() => this = normalized;
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 ClampMagnitude(Vector3 v, float max) => v.sqrMagnitude > max * max ? v.normalized * max : v;
    public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n) => Dot(n, n) < 1e-12f ? v : v - n * (Dot(v, n) / Dot(n, n));
    public static float Angle(Vector3 a, Vector3 b)
    {
        float d = F.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
        return d < 1e-15f ? 0f : F.Acos(Mathf.Clamp(Dot(a, b) / d, -1f, 1f)) * Mathf.Rad2Deg;
    }
    public static Vector3 MoveTowards(Vector3 cur, Vector3 target, float maxDelta)
    {
        float m = (target - cur).magnitude;
        return m <= maxDelta || m == 0f ? target : cur + (target - cur) / m * maxDelta;
    }

    // Turns the direction by at most maxRadiansDelta and changes the length by at most maxMagnitudeDelta.
    public static Vector3 RotateTowards(Vector3 cur, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
    {
        float cm = cur.magnitude, tm = target.magnitude;
        if (cm < 1e-5f || tm < 1e-5f)
        {
            return MoveTowards(cur, target, maxMagnitudeDelta);
        }
        Vector3 axis = Cross(cur, target);
        if (axis.sqrMagnitude < 1e-10f)
        {
            axis = Cross(cur, F.Abs(cur.y) < 0.99f * cm ? up : right);
        }
        float turn = F.Min(maxRadiansDelta * Mathf.Rad2Deg, Angle(cur, target));
        return Quaternion.AngleAxis(turn, axis) * (cur / cm) * Mathf.MoveTowards(cm, tm, maxMagnitudeDelta);
    }

    // The critically damped spring the engine uses.
    public static Vector3 SmoothDamp(Vector3 cur, Vector3 target, ref Vector3 vel, float smoothTime, float maxSpeed, float dt)
    {
        smoothTime = F.Max(0.0001f, smoothTime);
        float omega = 2f / smoothTime, k = omega * dt, e = 1f / (1f + k + 0.48f * k * k + 0.235f * k * k * k);
        Vector3 change = ClampMagnitude(cur - target, maxSpeed * smoothTime), temp = (vel + change * omega) * dt;
        vel = (vel - temp * omega) * e;
        Vector3 output = cur - change + (change + temp) * e;
        if (Dot(target - cur, output - target) > 0f)
        {
            vel = zero;
            return target;
        }
        return output;
    }
    /// <summary>
    /// Any index other than 0 or 1 gives z here, whereas Unity throws IndexOutOfRangeException for
    /// an index outside 0 to 2.
    /// </summary>
    public float this[int i] => i == 0 ? x : i == 1 ? y : z;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
}

[Serializable]
public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        axis = axis.normalized;
        float h = angle * Mathf.Deg2Rad * 0.5f, s = F.Sin(h);
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, F.Cos(h));
    }

    // The engine turns about z first, then x, then y.
    public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
    // Yaw and pitch turn forward onto the direction, which keeps up as near world up as it goes.
    public static Quaternion LookRotation(Vector3 forward)
    {
        Vector3 f = forward.normalized;
        return f == Vector3.zero ? identity : Euler(-F.Asin(f.y) * Mathf.Rad2Deg, F.Atan2(f.x, f.z) * Mathf.Rad2Deg, 0f);
    }
    public static Quaternion Inverse(Quaternion q) { float n = Dot(q, q); return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n); }
    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        Vector3 t = Vector3.Cross(u, v) * 2f;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

public static class Mathf
{
    public const float PI = 3.14159265f, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
    public static float Abs(float f) => F.Abs(f);
    public static float Exp(float f) => F.Exp(f);
    public static float Sin(float f) => F.Sin(f);
    public static float Cos(float f) => F.Cos(f);
    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static int Max(int a, int b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0f, 1f);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float MoveTowards(float cur, float target, float maxDelta) => F.Abs(target - cur) <= maxDelta ? target : cur + (target > cur ? maxDelta : -maxDelta);
    public static float Repeat(float t, float length) => Clamp(t - F.Floor(t / length) * length, 0f, length);
    public static int FloorToInt(float f) => (int)F.Floor(f);
    public static int RoundToInt(float f) => (int)F.Round(f);
}

[Serializable]
public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1f, 1f, 1f);
    public static Color Lerp(Color x, Color y, float t)
    {
        t = Mathf.Clamp01(t);
        return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
    }
}

public struct Ray
{
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
}

// Seeded, so that a run repeats.
public static class Random
{
    private static readonly System.Random rng = new System.Random(1);
    /// <summary>
    /// NextDouble stays below 1, so this never returns max, while Unity's float Range can return
    /// max as well as min.
    /// </summary>
    public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
}

[Serializable]
public struct Keyframe
{
    public float time, value;
    public Keyframe(float time, float value) { this.time = time; this.value = value; }
}

[Serializable]
public class AnimationCurve
{
    public Keyframe[] keys;
    /// <summary>
    /// Only time and value keys are kept; unlike Unity's AnimationCurve there are no tangents, wrap
    /// modes or Evaluate.
    /// </summary>
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
}

[Serializable]
public struct GradientColorKey
{
    public Color color;
    public float time;
    public GradientColorKey(Color col, float time) { color = col; this.time = time; }
}

[Serializable]
public struct GradientAlphaKey
{
    public float alpha, time;
    public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
}

[Serializable]
public class Gradient
{
    public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f) };
    public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f) };
    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
}
