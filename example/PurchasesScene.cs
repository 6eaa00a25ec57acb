/*
 * Builds the menu scene in code and wires PurchasesInitPart onto it, so purchase, unlock and
 * no-ads flows can be driven by button name. The registered builder creates the screens binding, a
 * dialog template and three world bindings, with only Forest free. The constructor then loads the
 * scene and makes a WorldModel per binding. It passes screens, IAP definitions, analytics, ads and
 * the three flags into PurchasesInitPart and opens world select. main reads the flags, then treats
 * each other argument as a step and prints the dialogs open after it.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.GameType.GameIAPs;
using Assets.Code.Init;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.Events;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Unlock;
using com.beltelor.TLPGame.AdNetworks;
using com.beltelor.TLPGame.Analytics;
using com.beltelor.TLPGame.Purchases;
using com.beltelor.TLPGame.tlpiab;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The menu scene (world select, world and car unlock, no-ads, car select, parental gate, dialogs), three worlds and
// three cars with the first of each free, and PurchasesInitPart on them; buttons are named after the steps.
public class PurchasesScene {
  public readonly TLPIAB iab = new TLPIAB();
  public readonly TLPAnalytics analytics = new TLPAnalytics();
  public readonly TLPAds ads = new TLPAds();
  public readonly ScreenController sc = new ScreenController(new Subject<ScreenEvent>());
  public readonly IRxRef<WorldModel> selectedWorld = RxRef.a<WorldModel>(null);
  public readonly ScreensBinding.Init screens;
  public readonly ImmutableArray<WorldModel> worlds;
  /// <summary>
  /// Only the first of the three cars is created unlocked.
  /// </summary>
  public readonly ModelsInitPart.AllCars cars = new(ImmutableArray.Create(new CarModel(true), new CarModel(false), new CarModel(false)));
  public UIClickForwarder noAds;
  /// <summary>
  /// Both are set by the builder; click searches root and openDialogs searches dialogs.
  /// </summary>
  GameObject root, dialogs;

  public PurchasesScene(bool unlockAll = false, bool boughtBefore = false, bool noAdsDisabled = false) {
    // These locals are filled inside the builder and read right after LoadScene, so they remain
    // null if the builder has not run.
    ScreensBinding binding = null;
    ModalDialog dialog = null;
    WorldBinding[] worldBindings = null;
    SceneManager.register("Assets/Scenes/Menu.unity", () => {
      root = Host.go("Menu", active: false);
      GameObject screen(string name) => Host.go(name, root.transform, false);
      UIClickForwarder button(string name, GameObject g) => Host.add<UIClickForwarder>(Host.go(name, g.transform));
      Text text(string name, GameObject g) => Host.add<Text>(Host.go(name, g.transform));
      UnlockScreenBinding unlock(string name, string buy) {
        var g = screen(name);
        return Host.add<UnlockScreenBinding>(g, ("_buyOneItem", button(buy, g)), ("_buyAllContent", button("buy-all", g)),
          ("_watchAd", button("watch-ad", g)), ("_noAds", Host.go("no-ads note", g.transform)),
          ("_itemPrice", text("item price", g)), ("_allContentPrice", text("all content price", g)));
      }
      var ws = screen("World Select");
      noAds = button("no-ads", ws);
      var gate = screen("Parental Gate");
      // Every screen is created inactive through screen(), leaving ScreenController to decide
      // which one shows.
      binding = Host.add<ScreensBinding>(root,
        ("_worldSelect", Host.add<WorldSelectBinding>(ws, ("_worlds", new[] { 1, 2, 3 }.map(i => button($"world-{i}", ws))), ("_noAds", noAds))),
        ("_worldUnlock", unlock("World Unlock", "buy-world")), ("_carUnlock", unlock("Car Unlock", "buy-car")),
        ("_noAds", unlock("No Ads", "buy-no-ads")), ("_carSelect", Host.add<CarSelectBinding>(screen("Car Select"))),
        ("_parentalGate", Host.add<ParentalGateBinding>(gate, ("_close", button("close", gate)))));
      dialogs = Host.go("Dialogs", root.transform);
      // The dialog template is made outside root and inactive. DialogFactory gets it with the
      // dialogs parent, so openDialogs sees only dialogs placed under that parent.
      var d = Host.go("Dialog", active: false);
      dialog = Host.add<ModalDialog>(d, ("_message", text("message", d)), ("_buttonText", text("button", d)), ("_button", button("close", d)));
      // Each IAP id comes from the lowercased world name, for example "Forest" gives
      // "world_forest".
      worldBindings = new[] { ("Forest", true), ("Desert", false), ("Arctic", false) }.map(w => Host.add<WorldBinding>(Host.go(w.Item1),
        ("free", w.Item2), ("iapData", new IAP($"world_{w.Item1.ToLower()}", IAP.Type.NonConsumable))));
      root.SetActive(true);
    });
    SceneManager.LoadScene("Menu");
    worlds = worldBindings.Select(b => new WorldModel(b)).ToImmutableArray();
    screens = new ScreensBinding.Init(binding, sc, worlds, selectedWorld);
    IAP sub(string id) => new IAP(id, IAP.Type.Subscription);
    var iaps = new IAPs(new IAP("full_game", IAP.Type.NonConsumable), new NoAdsIAP("no_ads"), new SubscriptionPlans(sub("sub_week"), sub("sub_month"), sub("sub_year")));
    new PurchasesInitPart(new PurchasesInitPartArgs(
      new ScreensInitPart(sc, true, selectedWorld, null), screens, analytics, iab, new DialogFactory(dialog, dialogs.transform),
      noAdsDisabled ? Future.successful(F.unit) : Future.unfulfilled<Unit>(), RxRef.a(unlockAll), RxRef.a(boughtBefore),
      Future.successful(ads), worlds, cars, noAds, _ => {}, iaps
    )).init();
    sc.goToNextScreen(screens.worldSelect);
  }

  public void click(string name) {
    // Clicks every active forwarder with the name, so a shared name such as "close" presses all
    // visible ones. ToArray snapshots them first because clicks can change the hierarchy.
    foreach (var b in root.GetComponentsInChildren<UIClickForwarder>().Where(b => b.name == name).ToArray()) EventSystem.click(b.gameObject);
  }

  /// <summary>
  /// Holds mouse button 0 for the given time, then runs one step after release so the release is
  /// seen.
  /// </summary>
  public void hold(float seconds) {
    Input.mouseButtons.Add(0);
    Host.frames(seconds);
    Input.mouseButtons.Remove(0);
    Engine.step();
  }

  public string[] openDialogs() => dialogs.GetComponentsInChildren<ModalDialog>()
    .Select(d => $"{string.Join(" | ", d.GetComponentsInChildren<Text>().Select(t => t.text.Replace("\n", " ")))} ({d.buttonColor})").ToArray();

  public static void main(string[] args) {
    var flags = new[] { "unlock-all", "bought-before", "no-ads-disabled" };
    var s = new PurchasesScene(args.Contains(flags[0]), args.Contains(flags[1]), args.Contains(flags[2]));
    Console.WriteLine($"worlds unlocked: {string.Join(", ", s.worlds.Select(w => $"{w.name} {w.isUnlocked}"))}; cars unlocked: {s.cars.models.Count(c => c.isUnlocked.value)} of 3");
    Console.WriteLine($"ads on: {s.ads.adsOn}; buy-all shown: {s.screens.worldUnlock.buyAllContent.gameObject.activeSelf}; no-ads shown: {s.noAds.gameObject.activeSelf}");
    s.sc.active.subscribe(a => Console.WriteLine($"  screen: {a.analyticsScreenName()}"));
    foreach (var step in args.Where(a => !flags.Contains(a))) {
      Console.WriteLine($"> {step}");
      if (step == "back") s.sc.userClickedBack();
      else if (step.StartsWith("gate")) s.hold(step == "gate" ? 3.5f : float.Parse(step[5..]));
      else if (step == "iab") foreach (var p in new[] { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer }) {
        // Switches the reported platform before each query, so iabOptions is checked once for
        // Android and once for iPhone.
        Application.platform = p;
        Console.WriteLine($"  iab options on {p}: {(PurchasesInitPart.iabOptions().isSome ? "some" : "none")}");
      }
      else s.click(step);
      foreach (var d in s.openDialogs()) Console.WriteLine($"  dialog: {d}");
    }
  }
}
