// Stand-in for DOTween (DG.Tweening): tweens, sequences and paths that really move their targets over the
// engine's frames; one hidden behaviour advances every playing tween each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening {
  public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, OutBounce }
  public enum LoopType { Restart, Yoyo }
  public enum UpdateType { Normal, Late, Fixed }
  public enum PathType { Linear, CatmullRom }
  public delegate void TweenCallback();

  public abstract class Tween {
    internal float duration, delay, pos;
    internal int loops = 1;
    internal LoopType loopType;
    internal Ease ease = Ease.OutQuad;
    internal bool playing = true, killed, autoKill = true, inSequence;
    internal TweenCallback onComplete;
    internal float fullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;
    protected Tween() => DOTween.add(this);
    internal abstract void apply(float f);
    internal virtual bool targetDead => false;

    internal void goTo(float p) {
      pos = p;
      if (p < delay) return;
      var t = p - delay;
      var loop = duration > 0 ? (int) (t / duration) : 0;
      if (loops >= 0 && loop >= loops) loop = loops - 1;
      var f = duration > 0 ? Math.Min(1, (t - loop * duration) / duration) : 1;
      apply(DOTween.eval(ease, loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - f : f));
    }
    internal void advance(float dt) {
      if (targetDead) { killed = true; return; }
      goTo(pos + dt);
      if (pos >= fullDuration) complete();
    }
    internal void complete() {
      playing = false;
      goTo(fullDuration);
      onComplete?.Invoke();
      if (autoKill) killed = true;
    }
  }

  public abstract class Tweener : Tween {}

  public class TweenerCore<T> : Tweener {
    readonly Object target; readonly Func<T> get; readonly Action<T> set; readonly Func<T, T, float, T> lerp; readonly T to;
    T from; bool started;
    internal TweenerCore(Object target, Func<T> get, Action<T> set, T to, float duration, Func<T, T, float, T> lerp) {
      this.target = target; this.get = get; this.set = set; this.to = to; this.duration = duration; this.lerp = lerp;
    }
    internal override bool targetDead => !target;
    internal override void apply(float f) {
      if (!started) { from = get(); started = true; }
      set(lerp(from, to, f));
    }
  }

  public sealed class PathTweener : Tweener {
    public PathOptions plugOptions;
    readonly Transform t; readonly Vector3[] path; Vector3[] pts;
    internal PathTweener(Transform t, Vector3[] path, float duration) { this.t = t; this.path = path; this.duration = duration; }
    internal override bool targetDead => !t;
    /// <summary>
    /// plugOptions.orientType is never read, so ToPath leaves rotation unchanged, unlike DOTween,
    /// which turns the target to face along the path.
    /// </summary>
    internal override void apply(float f) {
      pts ??= new[] { t.localPosition }.Concat(path).Concat(plugOptions.isClosedPath ? new[] { t.localPosition } : new Vector3[0]).ToArray();
      var s = f * (pts.Length - 1);
      var i = Math.Min((int) s, pts.Length - 2);
      t.localPosition = Vector3.Lerp(pts[i], pts[i + 1], s - i);
    }
  }

  public sealed class Sequence : Tween {
    readonly List<(float at, Tween t)> items = new();
    internal Sequence() => ease = Ease.Linear;
    internal void append(Tween t) {
      t.inSequence = true; t.playing = false;
      items.Add((duration, t));
      duration += t.fullDuration;
    }
    internal override void apply(float f) {
      var time = f * duration;
      foreach (var (at, t) in Enumerable.Reverse(items)) if (time < at && t.pos > 0) t.goTo(0);
      foreach (var (at, t) in items) if (time >= at) t.goTo(Math.Min(time - at, t.fullDuration));
    }
  }

  public static class DOTween {
    static readonly List<Tween> tweens = new();
    static Runner runner;
    class Runner : MonoBehaviour {
      public void Update() {
        foreach (var t in tweens.ToArray()) if (t.playing && !t.killed && !t.inSequence) t.advance(Time.deltaTime);
        tweens.RemoveAll(t => t.killed || t.inSequence);
      }
    }
    internal static void add(Tween t) {
      if (!runner) {
        var go = new GameObject("[DOTween]");
        Object.DontDestroyOnLoad(go);
        runner = go.AddComponent<Runner>();
      }
      tweens.Add(t);
    }
    public static Sequence Sequence() => new Sequence();

    internal static float eval(Ease e, float t) {
      switch (e) {
        case Ease.Linear: return t;
        case Ease.InQuad: return t * t;
        case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
        case Ease.OutBounce:
          if (t < 1 / 2.75f) return 7.5625f * t * t;
          if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
          if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
          t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        default: return 1 - (1 - t) * (1 - t);
      }
    }
  }

  public static class TweenSettingsExtensions {
    public static T SetLoops<T>(this T t, int loops, LoopType type = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = type; return t; }
    public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
    public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    public static Tweener SetEase(this TweenerCore<Vector3> t, Ease ease) { t.ease = ease; return t; }
    /// <summary>
    /// The update type is ignored: every tween advances in the runner's Update, unlike DOTween,
    /// which can run it in LateUpdate or FixedUpdate.
    /// </summary>
    public static T SetUpdate<T>(this T t, UpdateType type) where T : Tween => t;
    public static T SetAutoKill<T>(this T t, bool autoKill) where T : Tween { t.autoKill = autoKill; return t; }
    public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    public static Sequence Append(this Sequence s, Tween t) { s.append(t); return s; }
    public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
  }

  public static class TweenExtensions {
    public static T Play<T>(this T t) where T : Tween { if (!t.killed) t.playing = true; return t; }
    public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
    public static void Rewind(this Tween t) { t.playing = false; t.goTo(t.delay); t.pos = 0; }
    public static void Complete(this Tween t) { if (!t.killed && t.loops >= 0) t.complete(); }
    public static void Kill(this Tween t, bool complete = false) { if (complete) t.Complete(); t.killed = true; t.playing = false; }
  }

  public static class ShortcutExtensions {
    static TweenerCore<Vector3> v3(Transform t, Func<Vector3> get, Action<Vector3> set, Vector3 to, float d) =>
      new TweenerCore<Vector3>(t, get, set, to, d, Vector3.Lerp);
    public static TweenerCore<Vector3> DOScale(this Transform t, Vector3 to, float d) => v3(t, () => t.localScale, v => t.localScale = v, to, d);
    /// <summary>
    /// Each Euler angle is lerped on its own, so 350 to 10 sweeps 340 degrees, unlike DOTween's
    /// default rotate mode, which takes the shortest way.
    /// </summary>
    public static TweenerCore<Vector3> DORotate(this Transform t, Vector3 to, float d) =>
      v3(t, () => t.eulerAngles, v => t.eulerAngles = v, to, d);
    public static TweenerCore<Vector3> DOLocalRotate(this Transform t, Vector3 to, float d) =>
      v3(t, () => t.localRotation.eulerAngles, v => t.localRotation = Quaternion.Euler(v), to, d);
    /// <summary>
    /// pathType and resolution are ignored, so a CatmullRom path runs as straight segments with an
    /// equal share of time per waypoint, unlike DOTween, which curves it.
    /// </summary>
    public static PathTweener DOLocalPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, int resolution = 10) =>
      new PathTweener(t, path, duration);
  }

  public class DOTweenAnimation : MonoBehaviour {
    public enum AnimationType { Scale, Rotate, LocalRotate }
    public AnimationType animationType;
    public Vector3 endValueV3;
    public float duration = 1, delay;
    public Ease easeType = Ease.OutQuad;
    public int loops = 1;
    public LoopType loopType;
    public bool autoPlay = true, autoKill = true;
    Tween _tween;
    public Tween tween => _tween ??= create();
    Tween create() {
      var t = animationType == AnimationType.Scale ? transform.DOScale(endValueV3, duration)
        : animationType == AnimationType.Rotate ? transform.DORotate(endValueV3, duration)
        : transform.DOLocalRotate(endValueV3, duration);
      t.SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).SetAutoKill(autoKill);
      return autoPlay ? t : t.Pause();
    }
    public void Start() => _tween ??= create();
  }

  public class DOTweenPath : MonoBehaviour {
    public List<Vector3> wps = new();
  }
}

namespace DG.Tweening.Plugins.Options {
  public enum OrientType { None, ToPath }
  public struct PathOptions {
    public bool isClosedPath;
    public OrientType orientType;
  }
}
