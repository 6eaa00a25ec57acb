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

    public void chase(Either<Transform, Vector3> to, float duration, float zoom) {
      target = () => to.leftValue.fold(() => to.rightValue.get, t => t.position).withZ(zoom);
      start(State.CHASING, duration);
    }

    public void resetChase(float duration, Vector3 from) {
      this.from = from;
      start(State.RESETTING, duration);
    }

    void start(State s, float d) { state = s; duration = d; elapsed = 0; }

    public Vector3 getCameraPos(Vector3 current, Vector3 follow, float dt) {
      elapsed += dt;
      var k = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
      if (state == State.CHASING) return Vector3.Lerp(current, target(), k);
      if (k >= 1) state = State.INACTIVE;
      return Vector3.Lerp(from, follow, k);
    }
  }

  public readonly struct CameraOffsetData {
    public readonly Vector3 offset;
    public readonly float duration;
    public CameraOffsetData(Vector3 offset, float duration) { this.offset = offset; this.duration = duration; }
  }

  public static class MathUtils {
    public static float remap(float value, float from1, float to1, float from2, float to2) =>
      from2 + (value - from1) * (to2 - from2) / (to1 - from1);
  }

  public static class SRScenes {
    public sealed record SceneName(string name);
    public static readonly SceneName Empty = new SceneName("Empty");
  }

  public static class WaterSplash {
    public static ParticleSystem splashParticles { get; private set; }
    public static void initWorld(ParticleSystem particles) => splashParticles = particles;
  }
}
