// Stand-in for the maker's library TLPLib (com.beltelor.TLPLib.*): durations, player-pref values, the disposable
// tracker, the logger (to standard output), Unity references, serialized options, scene references that load
// through SceneManager, the click forwarder, the MonoBehaviour interfaces, the debug console, time-scale
// multipliers, validation attributes and the extension methods the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace com.beltelor.TLPLib.Data {
  public readonly struct Duration {
    public readonly int millis;
    public Duration(int millis) => this.millis = millis;
    public float seconds => millis / 1000f;
    public static DateTime operator +(DateTime t, Duration d) => t.AddMilliseconds(d.millis);
  }
  public static class DurationExts {
    public static Duration millis(this int ms) => new Duration(ms);
  }

  public sealed class PrefVal<A> {
    readonly string key; readonly A defaultValue; readonly Fn<string, A> read; readonly Fn<A, string> write;
    internal PrefVal(string key, A defaultValue, Fn<string, A> read, Fn<A, string> write) {
      this.key = key; this.defaultValue = defaultValue; this.read = read; this.write = write;
    }
    public A value {
      get => PlayerPrefs.HasKey(key) ? read(PlayerPrefs.GetString(key)) : defaultValue;
      set => PlayerPrefs.SetString(key, write(value));
    }
  }
  public sealed class PrefValStorage {
    public PrefVal<DateTime> dateTime(string key, DateTime defaultValue) =>
      new PrefVal<DateTime>(key, defaultValue, s => new DateTime(long.Parse(s)), d => d.Ticks.ToString());
  }
  public static class PrefVal {
    public static readonly PrefValStorage player = new PrefValStorage();
  }

  public sealed class UnityRef<A> : IDisposable where A : class {
    public A reference { get; private set; }
    public UnityRef(A reference) => this.reference = reference;
    public void Dispose() => reference = null;
  }
  public static class UnityRef {
    public static UnityRef<A> a<A>(A reference) where A : class => new UnityRef<A>(reference);
  }

  [Serializable]
  public class RuntimeSceneRef {
    [SerializeField] string _scenePath;
    public string scenePath => _scenePath;
    public Future<Scene> load(LoadSceneMode mode) =>
      Future.a<Scene>(p => ASync.WithDelay(0, () => p.complete(SceneManager.LoadScene(_scenePath, mode))));
  }

  [Serializable]
  public class RuntimeSceneRefWithComponent<A> : RuntimeSceneRef where A : Component {
    public new Future<A> load(LoadSceneMode mode) => Future.a<A>(p =>
      base.load(mode).onComplete(s => p.complete(s.GetRootGameObjects().Select(g => g.GetComponent<A>()).First(a => a)))
    );
  }
}

namespace com.beltelor.TLPLib.dispose {
  public sealed class DisposableTracker : IDisposable {
    readonly List<IDisposable> tracked = new();
    public void track(IDisposable d) => tracked.Add(d);
    public void Dispose() {
      var all = tracked.ToArray();
      tracked.Clear();
      foreach (var d in all) d.Dispose();
    }
  }
}

namespace com.beltelor.TLPLib.Logger {
  public sealed class Log {
    public static readonly Log d = new Log();
    public void error(object o) => Console.WriteLine($"[ERROR] {o}");
    public void debug(object o) => Console.WriteLine($"[DEBUG] {o}");
    public bool isDebug() => false;
  }
}

namespace com.beltelor.TLPLib.unity_serialization {
  [Serializable]
  public class UnityOption<A> {
    [SerializeField] bool _isSome;
    [SerializeField] A _value;
    public Option<A> value => _isSome ? F.some(_value) : F.none<A>();
  }
}

namespace com.beltelor.TLPLib.Components.Interfaces {
  public interface IMB_Awake { void Awake(); }
  public interface IMB_Start { void Start(); }
  public interface IMB_OnEnable { void OnEnable(); }
  public interface IMB_Update { void Update(); }
  public interface IMB_FixedUpdate { void FixedUpdate(); }
}

namespace com.beltelor.TLPLib.Components {
  public class UIClickForwarder : MonoBehaviour, IPointerClickHandler {
    readonly Subject<Unit> _onClick = new Subject<Unit>();
    public Reactive.IObservable<Unit> onClick => _onClick;
    public void OnPointerClick(PointerEventData eventData) => _onClick.push(F.unit);
  }
  public static class UIClickExts {
    public static Reactive.IObservable<Unit> uiClick(this GameObject go) =>
      (go.GetComponent<UIClickForwarder>() ?? go.AddComponent<UIClickForwarder>()).onClick;
  }
}

namespace com.beltelor.TLPLib.validations {
  [AttributeUsage(AttributeTargets.Field)] public sealed class NonEmptyAttribute : Attribute {}
}

namespace com.beltelor.TLPLib.Extensions {
  public static class Exts {
    public static B[] map<A, B>(this A[] arr, Fn<A, B> f) => arr.Select(a => f(a)).ToArray();
    public static Option<B> collectFirst<A, B>(this IEnumerable<A> e, Fn<A, Option<B>> f) {
      foreach (var a in e) { var b = f(a); if (b.isSome) return b; }
      return default;
    }
    public static IEnumerable<A> Concat<A>(this IEnumerable<A> e, A a) => e.Append(a);
    public static B then<A, B>(this A a, Fn<A, B> f) => f(a);
    public static A clone<A>(this A a, Transform parent = null) where A : Object => Object.Instantiate(a, parent);
    public static Vector3 with3(this Vector3 v, Option<float> x = default, Option<float> y = default, Option<float> z = default) =>
      new Vector3(x.getOrElse(v.x), y.getOrElse(v.y), z.getOrElse(v.z));
    public static Vector3 withZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
    public static Option<V> get<K, V>(this IDictionary<K, V> d, K key) => d.TryGetValue(key, out var v) ? F.some(v) : default;
    public static Option<string> nonEmptyOpt(this string s) => string.IsNullOrEmpty(s) ? default : F.some(s);
    public static IEnumerable<A> findObjectsOfTypeAll<A>(this Scene s) => s.GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<A>(true));
  }
}

namespace com.beltelor.TLPLib.Components.DebugConsole {
  public sealed class DConsole {
    public static readonly DConsole instance = new DConsole();
    readonly Dictionary<string, Action> commands = new();
    public event Act<DConsole> onShow;
    public IEnumerable<string> commandNames => commands.Keys;
    public void show() => onShow?.Invoke(this);
    public void run(string name) => commands[name]();
    public Registrar registrarFor(string prefix) => new Registrar(this, prefix);

    public sealed class Registrar {
      readonly DConsole console; readonly string prefix;
      internal Registrar(DConsole console, string prefix) { this.console = console; this.prefix = prefix; }
      public ISubscription register(string name, Action act) {
        var key = $"{prefix}/{name}";
        console.commands[key] = act;
        return new Subscription(() => console.commands.Remove(key));
      }
    }
  }
}

namespace com.beltelor.TLPLib.Utilities {
  public sealed class TimeScaleMultiplier {
    static readonly List<TimeScaleMultiplier> all = new();
    readonly float multiplier;
    bool _active;
    TimeScaleMultiplier(float multiplier) => this.multiplier = multiplier;
    public static TimeScaleMultiplier a(float multiplier, bool active) => new TimeScaleMultiplier(multiplier) { active = active };
    public bool active {
      get => _active;
      set {
        _active = value;
        if (value) all.Add(this); else all.Remove(this);
        Time.timeScale = all.Aggregate(1f, (s, m) => s * m.multiplier);
      }
    }
  }
}
