// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): the host registers what each
// scene holds, as a build's scene list would; loading runs it, single loads destroy the old scenes' objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement {
  public enum LoadSceneMode { Single, Additive }

  /// <summary>
  /// A class here, so scenes compare by reference, unlike Unity, where Scene is a struct.
  /// </summary>
  public sealed class Scene {
    public string name, path;
    public bool isLoaded => SceneManager.loaded.Contains(this);
    public GameObject[] GetRootGameObjects() =>
      GameObject.all.Where(g => g.transform.parent == null && g._scene == this).ToArray();
  }

  public static class SceneManager {
    static readonly Dictionary<string, Action> builds = new();
    internal static readonly List<Scene> loaded = new() { new Scene { name = "", path = "" } };
    internal static readonly Scene dontDestroy = new Scene { name = "DontDestroyOnLoad" };
    static Scene active = loaded[0], loading;
    internal static Scene target => loading ?? active;

    public static void register(string path, Action build) => builds[path] = build;
    public static int sceneCount => loaded.Count;
    public static Scene GetSceneAt(int i) => loaded[i];
    public static Scene GetActiveScene() => active;
    public static Scene GetSceneByPath(string path) => loaded.FirstOrDefault(s => s.path == path);

    /// <summary>
    /// Loads at once and returns the scene or null, unlike Unity, whose LoadScene returns nothing
    /// and finishes loading in the next frame.
    /// </summary>
    public static Scene LoadScene(string nameOrPath, LoadSceneMode mode = LoadSceneMode.Single) {
      var path = builds.Keys.FirstOrDefault(k => k == nameOrPath || Path.GetFileNameWithoutExtension(k) == nameOrPath);
      if (path == null) { Console.WriteLine($"Scene '{nameOrPath}' couldn't be loaded: it is not in the build"); return null; }
      if (mode == LoadSceneMode.Single) {
        foreach (var s in loaded) foreach (var g in s.GetRootGameObjects()) Object.Destroy(g);
        loaded.Clear();
      }
      var scene = new Scene { name = Path.GetFileNameWithoutExtension(path), path = path };
      loaded.Add(scene);
      if (mode == LoadSceneMode.Single) active = scene;
      loading = scene;
      try { builds[path](); } finally { loading = null; }
      return scene;
    }
  }
}
