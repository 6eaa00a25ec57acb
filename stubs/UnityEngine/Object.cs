// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms and their
// lifecycle, called by method name as Unity does. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {
  public class Object {
    static int nextId;
    readonly int id = ++nextId;
    internal bool destroyed;
    public string name { get; set; }
    public int GetInstanceID() => id;
    public override string ToString() => name;
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => id;
    static bool dead(Object o) => o is null || o.destroyed;
    public static implicit operator bool(Object o) => !dead(o);
    public static bool operator ==(Object a, Object b) => dead(a) || dead(b) ? dead(a) && dead(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Destruction happens at once and sends no OnDisable or OnDestroy, unlike Unity, which
    /// destroys after the current update loop and sends those messages.
    /// </summary>
    public static void Destroy(Object o) { if (o) o.destroy(); }
    internal virtual void destroy() => destroyed = true;
    public static void DontDestroyOnLoad(Object o) =>
      ((o as Component)?.gameObject ?? (GameObject) o).transform.root.gameObject._scene = SceneManager.dontDestroy;

    public static T Instantiate<T>(T original, Transform parent = null) where T : Object {
      var src = (original as Component)?.gameObject ?? (GameObject) (Object) original;
      var map = new Dictionary<Object, Object>();
      var copy = GameObject.copyTree(src, map);
      foreach (var kv in map) if (kv.Key is Component c and not Transform) GameObject.copyFields(c, kv.Value, map);
      copy.transform.SetParent(parent, false);
      copy.SetActive(src.activeSelf);
      return (T) map[original];
    }

    static readonly Dictionary<(Type, string), MethodInfo> methods = new();
    internal object call(string m, params object[] args) {
      var key = (GetType(), m);
      if (!methods.TryGetValue(key, out var mi)) {
        for (var t = GetType(); mi == null && t != null; t = t.BaseType)
          mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .FirstOrDefault(x => x.Name == m && x.GetParameters().Length == args.Length);
        methods[key] = mi;
      }
      try { return mi?.Invoke(this, args); }
      catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); return null; }
    }
  }

  public sealed class GameObject : Object {
    internal static readonly List<GameObject> all = new();
    internal readonly List<Component> comps = new();
    internal Scene _scene = SceneManager.target;
    bool self = true;
    public string tag { get; set; } = "Untagged";
    public Transform transform { get; }

    public GameObject(string name = "New Game Object") {
      this.name = name;
      all.Add(this);
      transform = new Transform { gameObject = this, name = name };
      comps.Add(transform);
    }

    public GameObject gameObject => this;
    public Scene scene => transform.parent ? transform.parent.gameObject.scene : _scene;
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public bool CompareTag(string t) => tag == t;

    public void SetActive(bool v) {
      if (self == v) return;
      var was = activeInHierarchy;
      self = v;
      if (was != activeInHierarchy) changed(!was);
    }
    internal void changed(bool on) {
      foreach (var c in comps.OfType<MonoBehaviour>().ToArray()) if (!c.destroyed) c.activated(on);
      foreach (var t in transform.children.ToArray()) if (t.gameObject.self) t.gameObject.changed(on);
    }

    public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));
    /// <summary>
    /// RequireComponent attributes are not read, so components they name are not added alongside,
    /// unlike Unity.
    /// </summary>
    public Component AddComponent(Type type) {
      var c = (Component) Activator.CreateInstance(type, true);
      c.gameObject = this; c.name = name;
      comps.Add(c);
      if (c is MonoBehaviour mb) {
        MonoBehaviour.live.Add(mb);
        if (activeInHierarchy) mb.activated(true);
      }
      return c;
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
      var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray();
    }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) {
      result.Clear();
      void walk(GameObject g) {
        if (!includeInactive && !g.activeInHierarchy) return;
        result.AddRange(g.comps.OfType<T>());
        foreach (var t in g.transform.children) walk(t.gameObject);
      }
      walk(this);
    }

    /// <summary>
    /// Every MonoBehaviour gets the call whether or not the object is active, and a missing method
    /// is skipped silently; Unity sends no messages to inactive objects and by default logs an
    /// error when no receiver has the method.
    /// </summary>
    public void SendMessage(string method, object arg = null) {
      foreach (var c in comps.OfType<MonoBehaviour>().ToArray()) c.call(method, arg == null ? new object[0] : new[] { arg });
    }

    internal override void destroy() {
      foreach (var t in transform.children.ToArray()) t.gameObject.destroy();
      foreach (var c in comps) { c.destroyed = true; if (c is MonoBehaviour mb) MonoBehaviour.live.Remove(mb); }
      transform.parent?.children.Remove(transform);
      all.Remove(this);
      base.destroy();
    }

    public static GameObject Find(string path) {
      var parts = path.TrimStart('/').Split('/');
      var starts = path.StartsWith("/")
        ? SceneManager.loaded.SelectMany(s => s.GetRootGameObjects())
        : all.Where(g => g.activeInHierarchy);
      foreach (var s in starts.Where(g => g.name == parts[0] && g.activeInHierarchy)) {
        var t = s.transform;
        foreach (var p in parts.Skip(1)) { t = t?.Find(p); }
        if (t && t.gameObject.activeInHierarchy) return t.gameObject;
      }
      return null;
    }

    internal static GameObject copyTree(GameObject src, Dictionary<Object, Object> map) {
      var go = new GameObject(src.name) { tag = src.tag, self = false };
      map[src] = go; map[src.transform] = go.transform;
      go.transform.localPosition = src.transform.localPosition;
      go.transform.localRotation = src.transform.localRotation;
      go.transform.localScale = src.transform.localScale;
      foreach (var c in src.comps.Skip(1)) map[c] = go.AddComponent(c.GetType());
      foreach (var t in src.transform.children) {
        var child = copyTree(t.gameObject, map);
        child.transform.SetParent(go.transform, false);
        child.self = t.gameObject.self;
      }
      return go;
    }

    /// <summary>
    /// Only Object references and arrays of them are remapped; a List or an instance of a
    /// serializable class is shared with the original, unlike Unity, which copies serialized values
    /// into the clone.
    /// </summary>
    internal static void copyFields(object from, object to, Dictionary<Object, Object> map) {
      for (var t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
          if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Namespace.StartsWith("UnityEngine")))
            f.SetValue(to, remap(f.GetValue(from), map));
    }
    static object remap(object v, Dictionary<Object, Object> map) {
      if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
      if (v is Array a && a.GetType().GetElementType().IsSubclassOf(typeof(Object))) {
        var n = (Array) a.Clone();
        for (var i = 0; i < n.Length; i++) n.SetValue(remap(n.GetValue(i), map), i);
        return n;
      }
      return v;
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;
    public bool CompareTag(string t) => gameObject.CompareTag(t);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string method, object arg = null) => gameObject.SendMessage(method, arg);
    internal override void destroy() {
      if (this is Transform) { gameObject.destroy(); return; }
      gameObject.comps.Remove(this);
      if (this is MonoBehaviour mb) MonoBehaviour.live.Remove(mb);
      base.destroy();
    }
  }

  public class Behaviour : Component {
    bool _enabled = true;
    public bool enabled {
      get => _enabled;
      set {
        if (_enabled == value) return;
        _enabled = value;
        if (gameObject.activeInHierarchy && this is MonoBehaviour mb && mb.awoken) call(value ? "OnEnable" : "OnDisable");
      }
    }
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
  }

  public class MonoBehaviour : Behaviour {
    internal static readonly List<MonoBehaviour> live = new();
    internal bool awoken, started;
    internal void activated(bool on) {
      if (on && !awoken) { awoken = true; call("Awake"); }
      if (enabled && !destroyed) call(on ? "OnEnable" : "OnDisable");
    }
    public Coroutine StartCoroutine(System.Collections.IEnumerator e) => Coroutine.start(this, e);
    public void StopCoroutine(Coroutine c) => c.stop();
  }

  public class Transform : Component {
    Transform _parent;
    internal readonly List<Transform> children = new();
    public Vector3 localPosition { get; set; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Transform parent { get => _parent; set => SetParent(value); }
    public Transform root => _parent ? _parent.root : this;
    public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    public Vector3 position {
      // World position only adds the parent's position; parent rotation and scale are ignored,
      // unlike Unity, which applies both to localPosition.
      get => _parent ? _parent.position + localPosition : localPosition;
      set => localPosition = _parent ? value - _parent.position : value;
    }
    public Quaternion rotation {
      // Angles add per axis, which matches Unity only for turns about a single axis.
      get => _parent ? Quaternion.Euler(_parent.rotation.eulerAngles + localRotation.eulerAngles) : localRotation;
      set => localRotation = _parent ? Quaternion.Euler(value.eulerAngles - _parent.rotation.eulerAngles) : value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

    public void SetParent(Transform p, bool worldPositionStays = true) {
      var pos = position; var was = gameObject.activeInHierarchy;
      _parent?.children.Remove(this);
      _parent = p;
      p?.children.Add(this);
      if (!p) gameObject._scene = SceneManager.target;
      if (worldPositionStays) position = pos;
      if (was != gameObject.activeInHierarchy) gameObject.changed(!was);
    }
  }
}
