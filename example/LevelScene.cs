/*
 * Builds a playable level in code and drives it frame by frame. The constructor first disposes any
 * earlier PlayScreen and screen root. It then registers and loads a Level scene holding revive
 * points, coins, stars, a rock and either a finish or block terrain. Next it builds a persistent
 * Screens root with inactive prefabs and a play screen, and passes everything to
 * PlayScreen.Init.LevelInit. drive stands in for trigger physics: once the car's x passes a
 * collider in ahead, it sends OnTriggerEnter2D for it. main picks a scenario from its first
 * argument and prints what the car, UI and level report.
 */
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
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// A level or block level, the play screen and its prefabs, and what the level loader does.
public class LevelScene {
  /// <summary>
  /// Static so that a later LevelScene can destroy the root left by the previous one;
  /// DontDestroyOnLoad would otherwise keep it across scene loads.
  /// </summary>
  static GameObject screenRoot;
  public Subject<ScreenEvent> events = new();
  /// <summary>
  /// Trigger colliders still in front of the car, in creation order. drive removes each one as the
  /// car reaches it, so each is sent exactly once.
  /// </summary>
  public List<Collider2D> ahead = new();
  public PlayScreen.Init.LevelInit level;
  public PlayUI ui;
  public RevivePopupBinding popup;
  public Level lvl;
  /// <summary>
  /// Stays none until level.finished fires; drive stops stepping as soon as it is set.
  /// </summary>
  public Option<LevelCompletedData> result;
  public BaseCar car => level.car;

  static GameObject at(string name, GameObject parent, float x, float y = 0) {
    var g = Host.go(name, parent.transform);
    g.transform.localPosition = new Vector3(x, y);
    return g;
  }
  /// <summary>
  /// Only objects made here are fed to drive as triggers. The rock at x 12 is made with at(), so it
  /// never is, and the keys scenario sends its collision by hand.
  /// </summary>
  GameObject thing(string name, GameObject parent, float x, string tag = "Untagged") {
    var g = at(name, parent, x);
    ahead.Add(Host.add<Collider2D>(g));
    g.tag = tag;
    return g;
  }
  /// <summary>
  /// Returns a field-name/value pair for Host.add, with the button object named after the field it
  /// fills.
  /// </summary>
  static (string, object) button(string name, GameObject parent) => (name, Host.add<UIClickForwarder>(Host.go(name, parent.transform)));
  static string scene(string name) => $"Assets/Scenes/{name}.unity";

  public LevelScene(int coins = 3, int stars = 1, bool blocks = false) {
    // Disposes a PlayScreen left from an earlier construction before a new one is wired.
    foreach (var old in PlayScreen.instance) old.Dispose();
    if (screenRoot) Object.Destroy(screenRoot);
    SceneManager.register(scene("Empty"), () => {});
    var (rockSprite, hit) = (new Sprite(), ScriptableObject.CreateInstance<SoundInfo>());
    hit.name = "rock hit";
    SceneManager.register(scene("Level"), () => {
      var root = Host.go("Level");
      // Revive points sit at x 0, 10 and 20 in the level.
      lvl = Host.add<Level>(root, ("revivePoints", new[] { 0, 10, 20 }.map(x => at("Revive", root, x).transform)),
        ("worldBindingLp", Host.add<WorldBindingLevelPart>(root, ("hitSoundData", new[] { new SpriteSound<SoundInfo> { sprite = rockSprite, sound = hit } }))));
      at("Start Position", root, 0);
      // With the defaults, coins sit at x 5, 10 and 15 and the single star at 7.5, so the star is
      // reached between the first two coins.
      for (var i = 1; i <= coins; i++) thing($"Coin {i}", root, 5 * i, "coin");
      for (var i = 1; i <= stars; i++) thing($"Star {i}", root, 5 * i + 2.5f).AddComponent<AchievementStar>();
      // The rock's sprite is the same one listed in hitSoundData, which pairs hitting it with the
      // "rock hit" sound.
      Host.add<SpriteRenderer>(Host.add<Collider2D>(at("Rock", root, 12)).gameObject, ("sprite", rockSprite));
      if (blocks) Host.add<BlockLevelBackgroundTerrains>(root);
      else thing("Finish", root, 30, "Finish");
    });
    SceneManager.LoadScene(scene("Level"));

    screenRoot = Host.go("Screens");
    Object.DontDestroyOnLoad(screenRoot);
    // Created inactive so that the UI, pause, revive and car templates under it do not run
    // themselves.
    var prefabs = Host.go("Prefabs", screenRoot.transform, false);
    GameObject prefab(string name) => Host.go(name, prefabs.transform);
    var uiGo = prefab("UI");
    var go = Host.add<HoldButton>(Host.go("Go", uiGo.transform));
    var uiPrefab = Host.add<StandardPlayUI>(uiGo, ("goButton", go), ("goButtonImage", Host.add<Image>(go.gameObject)), button("pauseButton", uiGo));
    var panel = prefab("Pause");
    var popupGo = prefab("Revive");
    var carGo = prefab("Car");
    var carPrefab = Host.add<BaseCar>(carGo, ("body", Host.add<Rigidbody2D>(carGo)));
    var screenGo = Host.go("Play Screen", screenRoot.transform);
    Transform part(string name) => Host.go(name, screenGo.transform).transform;
    var screen = Host.add<PlayScreen>(screenGo, ("camera", Host.add<Camera>(screenGo)), ("coinAudio", new Audio { clip = new AudioClip { name = "coin" } }),
      ("carDriveAudio", Host.add<AudioSource>(screenGo)), ("distanceText", Host.add<Text>(part("Distance").gameObject)),
      ("playUIParent", part("UI")), ("reviveParent", part("Revive")));

    // Stays none for a plain level; only block mode gives LevelInit block data.
    var blockData = F.none<BlockLevelData>();
    if (blocks) {
      SceneManager.register(scene("Hill"), () => {
        var b = Host.go("Hill", active: false);
        Host.add<LevelBlockBinding>(b, ("startPos", at("Start", b, 0).transform), ("endPos", at("End", b, 12, -4).transform),
          ("spawnPos", at("Spawn", b, 1, 1).transform), ("deathOffset", -2f));
      });
      // Loaded additively so the Level scene stays loaded; the blocks scenario reads scenes 0 and
      // 1.
      SceneManager.LoadScene(scene("Hill"), LoadSceneMode.Additive);
      // Describes three Hill blocks with x offsets 0, 1 and 1.
      blockData = new BlockLevelData { levelData = new[] { 0, 1, 1 }.map(x => new BlockInfo { scenePath = scene("Hill"), offset = new Vector2(x, 0) }) }.some();
    }

    var init = new PlayScreen.Init(screen, Host.add<PausePanelBinding>(panel, button("restart", panel), button("home", panel)),
      Host.add<RevivePopupBinding>(popupGo, button("revive", popupGo), button("close", popupGo)).some(), Future.successful(new TLPAds()));
    level = new PlayScreen.Init.LevelInit(init, carPrefab, F.none<Tpl<CarBinding, CarSprites>>(),
      Host.add<WorldBinding>(screenRoot, ("playUIPrefab", uiPrefab)), "Level 1", new LevelId(0, 0), RxRef.a(false), events, blockData);
    level.finished.subscribe(d => result = d.some());
    // The UI prefab lives under Prefabs, not under the play screen. This lookup therefore finds
    // only a PlayUI that Init has placed under the screen.
    ui = screenGo.GetComponentInChildren<PlayUI>();
    // Passing true includes inactive objects, because the revive popup stays hidden until a fall.
    popup = screenGo.GetComponentInChildren<RevivePopupBinding>(true);
  }

  /// <summary>
  /// Holds the go button and steps the engine in 1/60 s frames. It stops when seconds run out, when
  /// the level finishes, or when stop returns true; 0.5 s gives about 30 frames.
  /// </summary>
  public void drive(float seconds, Func<bool> stop = null, Action<Collider2D> reached = null) {
    EventSystem.press(ui.goButton.gameObject, true);
    // A null stop yields null, and null != true holds, so a missing stop never ends the loop
    // early.
    for (var t = 0f; t < seconds && result.isNone && stop?.Invoke() != true; t += 1 / 60f) {
      Engine.step();
      // ToArray copies the matches first, so ahead can be edited inside the loop.
      foreach (var c in ahead.Where(c => c.transform.position.x <= car.body.position.x).ToArray()) {
        ahead.Remove(c);
        car.SendMessage("OnTriggerEnter2D", c);
        reached?.Invoke(c);
      }
    }
  }

  public void fall(bool revive) {
    // Keeps horizontal speed but forces a fall at 30 units per second, then drives until the
    // revive popup shows or 3 s pass.
    car.body.velocity = new Vector2(car.body.velocity.x, -30);
    drive(3, () => popup.gameObject.activeSelf);
    say($"fell below {lvl.bottomLineY - 20}: popup {popup.gameObject.activeSelf}, time scale {Time.timeScale}");
    // Chooses the revive or close button of the popup according to the flag.
    EventSystem.click((revive ? popup.revive : popup.close).gameObject);
    say($"{(revive ? "revive" : "close")}: car at {car.body.position}, {level.playState.value}");
  }

  static void say(string s) => Console.WriteLine(s);
  static void key(KeyCode k) { say($"key {k}"); Input.keysDown.Add(k); Engine.run(2 / 60f); }

  public static void main(string[] args) {
    // Uses the argument at index i when it parses as an integer, else d. For example, "fall"
    // leaves coins 3 and stars 1, while "5 2" gives 5 coins, 2 stars and the default drive.
    int arg(int i, int d) => i < args.Length && int.TryParse(args[i], out var v) ? v : d;
    var mode = args.FirstOrDefault();
    var s = new LevelScene(arg(0, 3), arg(1, 1), mode == "blocks");
    var l = s.level;
    s.events.subscribe(e => say($"event: {e.GetType().Name}"));
    l.finished.subscribe(d => say($"finished: {d}"));
    say($"car at {s.car.transform.position}, camera at {l.camera.transform.position}");
    if (mode == "fall") {
      s.drive(1.5f);
      s.fall(true);
      s.drive(0.5f);
      s.fall(false);
    } else if (mode == "blocks") {
      foreach (var b in Enumerable.Range(0, 2).SelectMany(i => SceneManager.GetSceneAt(i).findObjectsOfTypeAll<LevelBlockBinding>()).OrderBy(b => b.startPos.position.x))
        say($"{b.name} ({b.gameObject.scene.name}): {b.startPos.position} to {b.endPos.position}");
      var line = 1f;
      s.drive(3, () => {
        // line starts at 1 so the first frame prints. After that, the assignment inside the
        // message records the new value, so a line is printed only when the death line moves.
        if (line != s.lvl.bottomLineY) say($"car x={s.car.body.position.x:F1}: death line {(line = s.lvl.bottomLineY) - 20}");
        return false;
      });
      s.fall(true);
    } else if (mode == "restart" || mode == "home") {
      EventSystem.click(s.ui.pauseButton.gameObject);
      var panel = s.ui.GetComponentInChildren<PausePanelBinding>();
      say($"pause: panel {panel.gameObject.activeSelf}, {l.pauseState.value}; {mode}");
      EventSystem.click((mode == "home" ? panel.home : panel.restart).gameObject);
    } else if (mode == "keys") {
      TestingShortcuts.enabled = true;
      l.setControlsActive(false, true, true);
      s.drive(0.5f);
      say($"controls {l.getActiveControls}: speed {s.car.body.velocity.x}");
      l.setControlsActive(true, true, true);
      // Releases the go button so the following key input acts on its own.
      EventSystem.press(s.ui.goButton.gameObject, false);
      key(KeyCode.A);
      Engine.run(0.5f);
      say($"Go up: speed {s.car.body.velocity.x:F1}");
      s.car.SendMessage("OnCollisionEnter2D", new Collision2D { collider = GameObject.Find("Rock").GetComponent<Collider2D>(), relativeVelocity = new Vector2(10, 0) });
      // The pre-increment adds one ammo through the collectable's value before printing it.
      say($"hit rock: sound {GameObject.Find("rock hit").GetComponent<AudioSource>().isPlaying}, ammo {++l.getCollectable(PlayScreen.Collectible.AMMO).value}");
      DConsole.instance.show();
      DConsole.instance.run("PlayScreen/Finish");
      key(KeyCode.G);
      EventSystem.click(s.popup.close.gameObject);
      key(KeyCode.F);
      key(KeyCode.R);
      l.Dispose();
      say($"disposed: {PlayScreen.instance}, UI gone {!s.ui}, scene {SceneManager.GetActiveScene().name}");
    } else s.drive(10, reached: c => say($"car x={s.car.body.position.x:F1} camera x={l.camera.transform.position.x:F1}: {c.name}" +
      (c.CompareTag("coin") ? $" hidden {!c.gameObject.activeSelf}, sound {AudioPlayer.source.clip.name}" : $", stars {l.achievementStars.value}")));
  }
}
