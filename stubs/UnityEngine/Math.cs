// Stand-in for the Unity engine's math types (UnityEngine): vectors, rotations about the axes kept as
// Euler angles, Mathf and Random.
using System;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public override string ToString() => $"({x:F2}, {y:F2})";
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static Vector3 operator *(float f, Vector3 a) => a * f;
    public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime) {
      var omega = 2 / Math.Max(0.0001f, smoothTime);
      var x = omega * Time.deltaTime;
      var exp = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
      var change = current - target;
      var temp = (velocity + change * omega) * Time.deltaTime;
      velocity = (velocity - temp * omega) * exp;
      return target + (change + temp) * exp;
    }
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
  }

  public struct Quaternion {
    public Vector3 eulerAngles;
    public static Quaternion identity => new Quaternion();
    /// <summary>
    /// Angles are kept as given, so Euler(-90, 0, 0).eulerAngles reads -90, where Unity normalizes
    /// it to 270.
    /// </summary>
    public static Quaternion Euler(Vector3 e) => new Quaternion { eulerAngles = e };
  }

  public class AnimationCurve {
    public float start = 1, end;
    /// <summary>
    /// A clamped straight line from start to end, 1 to 0 by default, unlike Unity, whose curves
    /// interpolate keyframes.
    /// </summary>
    public float Evaluate(float t) => Mathf.Lerp(start, end, t);
  }

  public static class Mathf {
    public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
    public static float Clamp01(float v) => Math.Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
  }

  public static class Random {
    static readonly System.Random rng = new System.Random();
    public static float value => (float) rng.NextDouble();
    public static float Range(float min, float max) => min + value * (max - min);
    public static Vector3 onUnitSphere {
      get {
        var v = new Vector3(Range(-1, 1), Range(-1, 1), Range(-1, 1));
        // A sample from a cube is normalized, so directions lean toward the cube's corners, unlike
        // Unity's uniform spread over the sphere.
        return v.magnitude > 0 ? v / v.magnitude : Vector3.forward;
      }
    }
  }
}
