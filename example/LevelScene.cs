using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Cars;
using Assets.Code.Constants.Testing;
using Assets.Code.Models;
using Assets.Code.Popups;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.PlayUI;
using Assets.Code.Sounds;
using Assets.Code.Utils;
using Code.LevelBlocks;
using com.beltelor.TLPGame.AdNetworks;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.DebugConsole;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// A straight level (start, coins, stars, revive points, a rock, the finish) or one of blocks from block scenes, the play
// screen with its world and the car, UI, pause panel and revive popup prefabs; then what the level loader does.
public class LevelScene {
  public const string levelPath = "Assets/Scenes/Levels/Level.unity";
  static string blockPath(string name) => $"Assets/Scenes/Blocks/{name}.unity";
  static GameObject screenRoot;

  public readonly Subject<ScreenEvent> events = new Subject<ScreenEvent>();
  public readonly List<Collider2D> ahead = new List<Collider2D>();
  public readonly PlayScreen.Init.LevelInit level;
  public readonly PlayUI ui;
  public readonly RevivePopupBinding popup;
  public readonly Camera camera;
  public Level lvl;
  public Collider2D rock;
  public Option<LevelCompletedData> result;
  public BaseCar car => level.car;

  static GameObject at(string name, GameObject parent, float x, float y = 0) {
    var g = Host.go(name, parent.transform);
    g.transform.localPosition = new Vector3(x, y);
    return g;
  }
  Collider2D thing(string name, GameObject parent, float x, string tag = "Untagged") {
    var c = Host.add<Collider2D>(at(name, parent, x));
    c.gameObject.tag = tag;
    ahead.Add(c);
    return c;
  }
  static UIClickForwarder button(string name, GameObject parent) => Host.add<UIClickForwarder>(Host.go(name, parent.transform));
  static SoundInfo sound(string name) { var s = ScriptableObject.CreateInstance<SoundInfo>(); s.name = name; return s; }

  public LevelScene(int coins = 3, int stars = 1, bool blocks = false) {
    foreach (var old in PlayScreen.instance) old.Dispose();
    if (screenRoot) Object.Destroy(screenRoot);
    SceneManager.register("Assets/Scenes/Empty.unity", () => {});
    var rockSprite = new Sprite();
    SceneManager.register(levelPath, () => {
      var root = Host.go("Level");
      var lp = Host.add<WorldBindingLevelPart>(root,
        ("hitSoundData", new[] { new SpriteSound<SoundInfo> { sprite = rockSprite, sound = sound("rock hit") } }));
      lvl = Host.add<Level>(root, ("worldBindingLp", lp), ("useFinishDelay", true),
        ("revivePoints", new[] { 0, 10, 20 }.Select(x => at($"Revive {x}", root, x).transform).ToArray()));
      at("Start Position", root, 0);
      for (var i = 1; i <= coins; i++) thing($"Coin {i}", root, 5 * i, "coin");
      for (var i = 1; i <= stars; i++) thing($"Star {i}", root, 5 * i + 2.5f).gameObject.AddComponent<AchievementStar>();
      rock = Host.add<Collider2D>(at("Rock", root, 12));
      Host.add<SpriteRenderer>(rock.gameObject, ("sprite", rockSprite));
      if (blocks) Host.add<BlockLevelBackgroundTerrains>(Host.go("Terrains", root.transform));
      else thing("Finish", root, 30, "Finish");
    });
    SceneManager.LoadScene(levelPath);

    screenRoot = Host.go("Screens");
    Object.DontDestroyOnLoad(screenRoot);
    var prefabs = Host.go("Prefabs", screenRoot.transform, false);
    var uiGo = Host.go("Play UI", prefabs.transform);
    var go = Host.add<HoldButton>(Host.go("Go", uiGo.transform));
    var uiPrefab = Host.add<StandardPlayUI>(uiGo, ("goButton", go), ("goButtonImage", Host.add<Image>(go.gameObject)), ("pauseButton", button("Pause", uiGo)));
    var panel = Host.go("Pause Panel", prefabs.transform);
    var panelPrefab = Host.add<PausePanelBinding>(panel, ("restart", button("Restart", panel)), ("home", button("Home", panel)), ("resume", button("Resume", panel)));
    var popupGo = Host.go("Revive Popup", prefabs.transform);
    var popupPrefab = Host.add<RevivePopupBinding>(popupGo, ("revive", button("Revive", popupGo)), ("close", button("Close", popupGo)));
    var carGo = Host.go("Car", prefabs.transform);
    var carPrefab = Host.add<BaseCar>(carGo, ("body", Host.add<Rigidbody2D>(carGo)));
    var world = Host.add<WorldBinding>(Host.go("World", screenRoot.transform), ("playUIPrefab", uiPrefab));
    camera = Host.add<Camera>(Host.go("Camera", screenRoot.transform));
    var screenGo = Host.go("Play Screen", screenRoot.transform);
    var uiParent = Host.go("UI", screenGo.transform).transform;
    var reviveParent = Host.go("Revive", screenGo.transform).transform;
    var screen = Host.add<PlayScreen>(screenGo, ("camera", camera), ("coinAudio", new Audio { clip = new AudioClip { name = "coin" } }),
      ("carDriveAudio", Host.add<AudioSource>(screenGo)), ("distanceText", Host.add<Text>(Host.go("Distance", screenGo.transform))),
      ("playUIParent", uiParent), ("reviveParent", reviveParent));

    var blockData = F.none<BlockLevelData>();
    if (blocks) {
      void block(string name, Vector2 end, Vector2 spawn, float deathOffset) => SceneManager.register(blockPath(name), () => {
        var b = Host.go(name, active: false);
        Host.add<LevelBlockBinding>(b, ("startPos", at("Start", b, 0).transform), ("endPos", at("End", b, end.x, end.y).transform),
          ("spawnPos", at("Spawn", b, spawn.x, spawn.y).transform), ("deathOffset", deathOffset));
      });
      block("Flat", new Vector2(10, 0), new Vector2(2, 1), 0);
      block("Hill", new Vector2(12, -4), new Vector2(1, 1), -2);
      SceneManager.LoadScene(blockPath("Flat"), LoadSceneMode.Additive);
      SceneManager.LoadScene(blockPath("Hill"), LoadSceneMode.Additive);
      BlockInfo info(string name, float x) => new BlockInfo { scenePath = blockPath(name), offset = new Vector2(x, 0) };
      blockData = new BlockLevelData { levelData = new[] { info("Flat", 0), info("Hill", 1), info("Flat", 0) } }.some();
    }

    var init = new PlayScreen.Init(screen, panelPrefab, popupPrefab.some(), Future.successful(new TLPAds()));
    level = new PlayScreen.Init.LevelInit(init, carPrefab, F.none<Tpl<CarBinding, CarSprites>>(), world, "Level 1",
      new LevelId(0, 0), RxRef.a(false), events, blockData);
    level.finished.subscribe(d => result = d.some());
    ui = uiParent.GetComponentInChildren<PlayUI>();
    popup = reviveParent.GetComponentInChildren<RevivePopupBinding>(true);
  }

  public void drive(float seconds, Func<bool> stop = null, Action<Collider2D> reached = null) {
    EventSystem.press(ui.goButton.gameObject, true);
    for (var t = 0f; t < seconds && result.isNone && stop?.Invoke() != true; t += 1 / 60f) {
      Engine.step();
      foreach (var c in ahead.Where(c => c.transform.position.x <= car.body.position.x).ToArray()) {
        ahead.Remove(c);
        car.SendMessage("OnTriggerEnter2D", c);
        reached?.Invoke(c);
      }
    }
  }

  public void fall(bool revive) {
    car.body.velocity = new Vector2(car.body.velocity.x, -30);
    Console.WriteLine($"car drives off an edge at x={car.body.position.x:F1}");
    drive(3, () => popup.gameObject.activeSelf);
    Console.WriteLine($"car at y={car.body.position.y:F1}, death line {lvl.bottomLineY - 20}: revive popup shown {popup.gameObject.activeSelf}, time scale {Time.timeScale}");
    EventSystem.click((revive ? popup.revive : popup.close).gameObject);
    Console.WriteLine($"{(revive ? "revive" : "close")}: car at {car.body.position}, play state {level.playState.value}, time scale {Time.timeScale}");
  }

  static void key(KeyCode k) { Input.keysDown.Add(k); Engine.step(); }

  public static void main(string[] args) {
    int arg(int i, int d) => i < args.Length && int.TryParse(args[i], out var v) ? v : d;
    var mode = args.FirstOrDefault();
    var s = new LevelScene(arg(0, 3), arg(1, 1), mode == "blocks");
    var start = Time.time;
    s.events.subscribe(e => Console.WriteLine($"event: {e.GetType().Name}"));
    s.level.finished.subscribe(d => Console.WriteLine($"finished: {d}"));
    Console.WriteLine($"car at {s.car.transform.position}, camera at {s.camera.transform.position}");
    switch (mode) {
      case "fall":
        s.drive(1.5f);
        s.fall(true);
        s.drive(0.5f);
        s.fall(false);
        break;
      case "blocks":
        foreach (var b in Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
                   .Select(g => g.GetComponent<LevelBlockBinding>()).Where(b => b).OrderBy(b => b.transform.position.x))
          Console.WriteLine($"block {b.name} in scene {b.gameObject.scene.name}: start {b.startPos.position}, end {b.endPos.position}, spawn {b.spawnPos.position}");
        var line = float.NaN;
        s.drive(3, () => {
          if (line != s.lvl.bottomLineY) Console.WriteLine($"car x={s.car.body.position.x:F1}: death line {(line = s.lvl.bottomLineY) - 20}");
          return false;
        });
        s.fall(true);
        break;
      case "restart":
      case "home":
        s.drive(1);
        EventSystem.click(s.ui.pauseButton.gameObject);
        var panel = s.ui.GetComponentInChildren<PausePanelBinding>();
        Console.WriteLine($"pause: panel shown {panel.gameObject.activeSelf}, pause state {s.level.pauseState.value}");
        Console.WriteLine($"click {mode}");
        EventSystem.click((mode == "home" ? panel.home : panel.restart).gameObject);
        break;
      case "keys":
        TestingShortcuts.enabled = true;
        PlayScreen.onPlayScreenInitialized(l => Console.WriteLine($"onPlayScreenInitialized: {l.nameSuffix}"));
        s.level.setControlsActive(false, true, true);
        s.drive(0.5f);
        Console.WriteLine($"controls {s.level.getActiveControls}, Go held 0.5 s: speed {s.car.body.velocity.x:F1}, Go shown {s.ui.goButton.gameObject.activeSelf}");
        s.level.setControlsActive(true, true, true);
        Input.acceleration = new Vector3(3, 0);
        s.drive(0.5f);
        Input.acceleration = Vector3.zero;
        Console.WriteLine($"tilt 3 for 0.5 s: speed {s.car.body.velocity.x:F1}, turned {s.car.transform.eulerAngles.z:F1} deg");
        EventSystem.press(s.ui.goButton.gameObject, false);
        key(KeyCode.A);
        Engine.run(0.5f);
        Console.WriteLine($"key A, Go released 0.5 s: speed {s.car.body.velocity.x:F1}");
        s.car.SendMessage("OnCollisionEnter2D", new Collision2D { collider = s.rock, relativeVelocity = new Vector2(10, 0) });
        Console.WriteLine($"hit {s.rock.name}: sound 'rock hit' playing {GameObject.Find("rock hit")?.GetComponent<AudioSource>().isPlaying == true}");
        s.level.getCollectable(PlayScreen.Collectible.HEALTH).value = 3;
        s.level.getCollectable(PlayScreen.Collectible.AMMO).value += 5;
        Console.WriteLine($"collectables: health {s.level.getCollectable(PlayScreen.Collectible.HEALTH).value}, ammo {s.level.getCollectable(PlayScreen.Collectible.AMMO).value}");
        DConsole.instance.show();
        Console.WriteLine($"console: {string.Join(", ", DConsole.instance.commandNames)}");
        DConsole.instance.run("PlayScreen/Finish");
        Console.WriteLine("key G");
        key(KeyCode.G);
        Console.WriteLine($"revive popup shown {s.popup.gameObject.activeSelf}");
        EventSystem.click(s.popup.close.gameObject);
        Console.WriteLine("key F");
        key(KeyCode.F);
        Console.WriteLine("key R");
        key(KeyCode.R);
        s.level.Dispose();
        Console.WriteLine($"disposed: instance {PlayScreen.instance}, UI destroyed {!s.ui}, scene {SceneManager.GetActiveScene().name}, console commands {DConsole.instance.commandNames.Count()}");
        break;
      default:
        s.drive(10, reached: c => Console.WriteLine(
          $"t={Time.time - start:F2} car x={s.car.body.position.x:F1} camera x={s.camera.transform.position.x:F1}: {c.name}" +
          (c.CompareTag("coin") ? $" hidden {!c.gameObject.activeSelf}, sound {AudioPlayer.source.clip.name}"
            : c.CompareTag("Finish") ? "" : $" stars {s.level.achievementStars.value}")));
        break;
    }
  }
}
