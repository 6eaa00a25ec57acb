// Stand-in for the Unity engine's run time (UnityEngine): the frame loop that the host drives (Engine.step),
// time, coroutines, input set by the host, the platform, player prefs kept in memory, and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
  public static class Engine {
    public static void step(float dt = 1 / 60f) {
      Time.advance(dt);
      foreach (var mb in live()) if (!mb.started && mb.isActiveAndEnabled) { mb.started = true; mb.call("Start"); }
      // Bodies only move by their velocity, with no gravity, collisions or contact messages, and
      // this runs before FixedUpdate, whereas Unity simulates after it.
      foreach (var rb in GameObject.all.SelectMany(g => g.GetComponents<Rigidbody2D>()).ToArray())
        if (rb.gameObject.activeInHierarchy) rb.position += rb.velocity * Time.deltaTime;
      foreach (var mb in live()) if (mb.isActiveAndEnabled) mb.call("FixedUpdate");
      foreach (var mb in live()) if (mb.isActiveAndEnabled) mb.call("Update");
      Coroutine.stepAll();
      Input.keysDown.Clear();
    }
    public static void run(float seconds, float dt = 1 / 60f) { for (var t = 0f; t < seconds - 1e-4f; t += dt) step(dt); }
    static IEnumerable<MonoBehaviour> live() => MonoBehaviour.live.ToArray().Where(m => !m.destroyed);
  }

  public static class Time {
    static double t;
    public static float time => (float) t;
    public static float deltaTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static float realtimeSinceStartup { get; private set; }
    public static int frameCount { get; private set; }
    public static float timeScale { get; set; } = 1;
    internal static void advance(float dt) {
      unscaledDeltaTime = dt; deltaTime = dt * timeScale; t += deltaTime;
      realtimeSinceStartup += dt; frameCount++;
    }
  }

  public sealed class WaitForSeconds {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
  }

  public sealed class Coroutine {
    static readonly List<Coroutine> running = new();
    readonly MonoBehaviour owner; readonly IEnumerator it; float until;
    Coroutine(MonoBehaviour owner, IEnumerator it) { this.owner = owner; this.it = it; }
    internal static Coroutine start(MonoBehaviour owner, IEnumerator it) {
      var c = new Coroutine(owner, it);
      running.Add(c); c.next();
      return c;
    }
    internal void stop() => running.Remove(this);
    /// <summary>
    /// Any yield other than WaitForSeconds, including a nested Coroutine or IEnumerator, resumes on
    /// the next step; Unity waits for a nested one to finish.
    /// </summary>
    void next() {
      if (!it.MoveNext()) stop();
      else until = it.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
    }
    internal static void stepAll() {
      foreach (var c in running.ToArray()) {
        if (!c.owner || !c.owner.gameObject.activeInHierarchy) c.stop();
        else if (Time.time + 1e-5f >= c.until && running.Contains(c)) c.next();
      }
    }
  }

  public enum KeyCode { None, A, F, G, R }
  public static class Input {
    public static readonly HashSet<KeyCode> keysDown = new();
    public static readonly HashSet<int> mouseButtons = new();
    public static Vector3 acceleration { get; set; }
    public static bool GetKeyDown(KeyCode k) => keysDown.Contains(k);
    public static bool GetMouseButton(int b) => mouseButtons.Contains(b);
  }

  public enum RuntimePlatform { LinuxPlayer, LinuxEditor, WindowsPlayer, OSXPlayer, IPhonePlayer, Android }
  public static class Application {
    public static bool isEditor { get; set; }
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
  }

  public static class PlayerPrefs {
    /// <summary>
    /// Values live in memory for this process only, unlike Unity, which saves them between runs.
    /// </summary>
    static readonly Dictionary<string, object> values = new();
    public static bool HasKey(string k) => values.ContainsKey(k);
    public static void DeleteKey(string k) => values.Remove(k);
    public static string GetString(string k, string d = "") => values.TryGetValue(k, out var v) ? (string) v : d;
    public static void SetString(string k, string v) => values[k] = v;
  }

  public class ScriptableObject : Object {
    public static T CreateInstance<T>() where T : ScriptableObject => (T) Activator.CreateInstance(typeof(T), true);
  }

  [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute {}
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute {
    public RequireComponent(Type t) {}
  }
  public sealed class CreateAssetMenuAttribute : Attribute { public string menuName, fileName; }
}

namespace UnityEngine.Serialization {
  public sealed class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string old) {} }
}
