/*
 * Small game helpers: a camera mover that eases toward a chase target or back to a followed point,
 * a linear range remap, a scene name and a static slot for splash particles.
 */
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using UnityEngine;

namespace Assets.Code.Utils {
  public class CameraChaseController {
    public enum State : byte { INACTIVE, CHASING, RESETTING }
    public State state { get; private set; }
    Fn<Vector3> target;
    Vector3 from;
    float duration, elapsed;

    /// <summary>
    /// The lambda runs every frame, so a Transform target is followed as it moves, and z always
    /// becomes zoom.
    /// </summary>
    public void chase(Either<Transform, Vector3> to, float duration, float zoom) =>
      start(State.CHASING, duration, () => to.leftValue.fold(() => to.rightValue.get, t => t.position).withZ(zoom));
    public void resetChase(float duration, Vector3 from) { this.from = from; start(State.RESETTING, duration, null); }
    void start(State s, float d, Fn<Vector3> t) { state = s; duration = d; elapsed = 0; target = t; }

    public Vector3 getCameraPos(Vector3 current, Vector3 follow, float dt) {
      elapsed += dt;
      // A duration of zero or less gives k = 1; a duration of 2 after 0.5 s gives 0.25.
      var k = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
      // Each frame lerps from the current position, so a growing share of the gap closes; CHASING
      // never ends in this method.
      if (state == State.CHASING) return Vector3.Lerp(current, target(), k);
      if (k >= 1) state = State.INACTIVE;
      return Vector3.Lerp(from, follow, k);
    }
  }

  public readonly record struct CameraOffsetData(Vector3 offset, float duration);

  public static class MathUtils {
    public static float remap(float value, float from1, float to1, float from2, float to2) =>
      from2 + (value - from1) * (to2 - from2) / (to1 - from1);
  }

  public static class SRScenes {
    public static class Empty { public const string name = "Empty"; }
  }

  public static class WaterSplash {
    public static ParticleSystem splashParticles;
    public static void initWorld(ParticleSystem particles) => splashParticles = particles;
  }
}
