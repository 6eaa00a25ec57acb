/*
 * Builds the level-finish winnings box in code and lets main drive it step by step. The registered
 * builder creates an inactive coin template, a coin layer, a tween path, the coin clicker, the
 * free-coins popup, an inactive ad button and three trophies. The constructor then loads the scene
 * and wraps the ad button in an Init with a two-second cooldown stored under adPrefKey. It also
 * counts the clicks that Init lets through. main spawns coins, runs each non-numeric argument as a
 * step, and prints the state of the clicker, popup, ad button and trophies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Code.Models;
using Assets.Code.Screens.LevelFinish;
using Assets.Code.Utils;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Reactive;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The level-finish box: its coin clicker with a coin prefab, the free-coins popup, the incentivized-ad button and the trophies.
public class FinishScene {
  /// <summary>
  /// main deletes this preference before building the scene, so each run starts with no stored ad
  /// cooldown.
  /// </summary>
  public const string adPrefKey = "finish-ad-cooldown";
  public WinningsBox box;
  public WatchIncentivizedAdButton adButton;
  public WatchIncentivizedAdButton.Init ad;
  public WinningBoxRc rc;
  public Transform coinLayer;
  /// <summary>
  /// Incremented for each click the ad Init emits on uiClick; main compares it before and after an
  /// "ad" step to report whether that click got through.
  /// </summary>
  public int adClicksPassed;

  public FinishScene() {
    SceneManager.register("Assets/Scenes/LevelFinish.unity", () => {
      var root = Host.go("WinningsBox", active: false);
      // The Prefabs parent is created inactive so the coin template never plays. It also sits
      // outside coinLayer, so coins never includes it.
      var prefabs = Host.go("Prefabs", root.transform, false);
      var coinGo = Host.go("Coin", prefabs.transform);
      // playing() finds particle systems through the exact path Mover/Pulse/<name>, so renaming
      // these objects makes that lookup fail with a null reference.
      var mover = Host.go("Mover", coinGo.transform);
      var pulse = Host.go("Pulse", mover.transform);
      var coin = Host.add<CoinToClick>(coinGo, ("forMovingLocally", mover.transform), ("forPulse", pulse.transform),
        ("explosion", Host.go("Explosion", pulse.transform).AddComponent<ParticleSystem>()),
        ("spray", Host.go("Spray", pulse.transform).AddComponent<ParticleSystem>()));
      coinLayer = Host.go("Coin Layer", root.transform).transform;
      var path = Host.go("Path", root.transform).AddComponent<DOTweenPath>();
      // Four waypoints form a diamond 80 units wide and 40 tall, starting at the origin.
      path.wps.AddRange(new[] { new Vector3(0, 0), new Vector3(40, 20), new Vector3(80, 0), new Vector3(40, -20) });
      var clicker = Host.add<CoinClicker>(Host.go("Coin Clicker", root.transform), ("coinToClickPrefab", coin), ("coinLayer", coinLayer),
        ("spawnPoints", new List<Vector3> { new Vector3(-300, 0), new Vector3(0, 200), new Vector3(300, 0) }), ("path", path),
        ("coinCollectSound", new Audio { clip = new AudioClip { name = "coin collect" } }));
      var popupGo = Host.go("Free Coins Popup", root.transform);
      var popup = Host.add<FreeCoinsPopup>(popupGo, ("_close", Host.add<UIClickForwarder>(Host.go("Close", popupGo.transform))),
        ("_watchAd", Host.add<UIClickForwarder>(Host.go("Watch Ad", popupGo.transform))));
      var adGo = Host.go("Watch Ad Button", root.transform, false);
      adButton = Host.add<WatchIncentivizedAdButton>(adGo, ("active", Host.go("Active", adGo.transform)),
        ("inactive", Host.go("Inactive", adGo.transform)), ("countDown", Host.go("Count Down", adGo.transform).AddComponent<Text>()));
      WinningBoxRc.TrophyData trophy(int m) {
        object t = new WinningBoxRc.TrophyData();
        Host.set(t, "_multiplier", m);
        Host.set(t, "_trophySprite", new Sprite { name = $"trophy x{m}" });
        return (WinningBoxRc.TrophyData) t;
      }
      object trophies = new WinningBoxRc.Trophies();
      // First place gets multiplier 3, second 2, third 1, each with a sprite named after its
      // multiplier.
      Host.set(trophies, "_first", trophy(3)); Host.set(trophies, "_second", trophy(2)); Host.set(trophies, "_third", trophy(1));
      rc = Host.add<WinningBoxRc>(Host.go("Trophies", root.transform), ("_trophies", trophies));
      box = Host.add<WinningsBox>(root, ("coinsToClick", clicker), ("freeCoinsPopup", popup), ("coinsToSpawn", 3));
      root.SetActive(true);
    });
    SceneManager.LoadScene("LevelFinish");
    // 2000.millis() is the cooldown; main's "wait" step sleeps the same 2000 ms so the cooldown
    // can run out.
    ad = new WatchIncentivizedAdButton.Init(adButton, adPrefKey, 2000.millis());
    ad.uiClick.subscribe(_ => adClicksPassed++);
    // The ad button was built inactive and is switched on only after its Init exists, followed by
    // one engine step.
    adButton.gameObject.SetActive(true);
    Engine.step();
  }

  /// <summary>
  /// Returns every coin now under the coin layer, including unclicked coins left from earlier
  /// spawns.
  /// </summary>
  public CoinToClick[] respawn(int n) { box.coinsToClick.spawnCoinsToClick(n); return coins; }
  public CoinToClick[] coins => coinLayer.GetComponentsInChildren<CoinToClick>();

  static bool playing(CoinToClick c, string ps) => c.transform.Find("Mover").Find("Pulse").Find(ps).GetComponent<ParticleSystem>().isPlaying;

  public static void main(string[] args) {
    PlayerPrefs.DeleteKey(adPrefKey);
    var s = new FinishScene();
    var clicker = s.box.coinsToClick;
    // The first numeric argument is the coin count and the second the finishing place; further
    // numbers are ignored. For example, "5 c1 2" spawns 5 coins, uses place 2 and runs the single
    // step "c1".
    var nums = args.Where(a => int.TryParse(a, out _)).Select(int.Parse).ToArray();
    var spawned = nums.Length > 0 ? nums[0] : s.box.coinsToSpawn;
    var place = nums.Length > 1 ? nums[1] : 1;
    clicker.spawnCoinsToClick(spawned);
    Host.frames(0.5f);
    Console.WriteLine($"spawned {spawned} coins:");
    foreach (var c in s.coins) Console.WriteLine($"  {c.name} at {c.transform.localPosition}, moving at {c.forMovingLocally.localPosition}, spray {playing(c, "Spray")}");
    // A snapshot of the coins: "cN" clicks placed[N-1] from the latest spawn or respawn, not from
    // the live list. An N outside it throws IndexOutOfRangeException.
    var placed = s.coins;
    foreach (var a in args.Where(a => !int.TryParse(a, out _))) {
      var passed = s.adClicksPassed;
      // "cleanup" also starts with "c", but "leanup" does not parse as a number, so it falls
      // through to its own branch.
      if (a.StartsWith("c") && int.TryParse(a.Substring(1), out var n)) EventSystem.click(placed[n - 1].gameObject);
      else if (a == "cleanup") clicker.cleanUpUnclickedCoins();
      else if (a == "respawn") placed = s.respawn(spawned);
      else if (a == "close") EventSystem.click(s.box.freeCoinsPopup.closeButton.gameObject);
      else if (a == "ad") EventSystem.click(s.adButton.gameObject);
      else if (a == "reset") s.ad.resetCooldownTimer();
      else if (a == "wait") Thread.Sleep(2000);
      else if (a == "in") s.ad.animateIn();
      else if (a == "out") s.ad.animateOut();
      else if (a == "shake" || a == "still") s.ad.changeShakeState(a == "shake");
      else { Console.WriteLine($"unknown step {a}"); continue; }
      // The ad-button animation steps advance only 0.1 s so the print catches the tween mid-way;
      // all other steps advance 0.6 s.
      Host.frames(a == "in" || a == "out" || a == "shake" ? 0.1f : 0.6f);
      var live = s.coins;
      Console.WriteLine($"{a}: coins clicked {clicker.coinsClicked.value}, coins left {live.Length} (exploding {live.Count(c => playing(c, "Explosion"))}), " +
        $"sound '{AudioPlayer.source.clip?.name}', popup shown {s.box.freeCoinsPopup.gameObject.activeSelf}, " +
        $"ad {s.adButton.GetComponentInChildren<Text>(true).text} {(s.adButton.transform.Find("Active").gameObject.activeSelf ? "active" : "inactive")}" +
        $"{(a == "ad" ? $", click passed {s.adClicksPassed > passed}" : "")}, scale {s.adButton.transform.localScale.x:F2}, rotation {s.adButton.transform.eulerAngles.z:F2}");
    }
    // The place is cast to uint without a check, so a negative place such as -1 becomes
    // 4294967295.
    var trophy = s.rc.trophies.trophyByPlace(new FinishPlace((uint) place));
    // fold prints "none" when no trophy exists for the place.
    Console.WriteLine($"place {place}: trophy {trophy.fold("none", t => $"{t.trophySprite.name}, multiplier {t.multiplier}")}; denominator {s.rc.denominator}");
  }
}
