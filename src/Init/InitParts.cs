/*
 * Groups startup wiring for purchases and screens. PurchasesInitPartArgs bundles every dependency
 * that purchase setup takes into one record, and AllCars carries the car models. ScreensInitPart
 * holds the screen controller, the parental-gate flag and the selected world. It offers two
 * helpers: one toggles the buy-all buttons on the unlock screens and on the no-ads screen
 * separately, and the other binds the subscription panel to reactive flags.
 */
using System.Collections.Immutable;
using Assets.Code.GameType.GameIAPs;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Factories;
using com.beltelor.TLPGame.AdNetworks;
using com.beltelor.TLPGame.Analytics;
using com.beltelor.TLPGame.tlpiab;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code.Init {
  public record PurchasesInitPartArgs(
    ScreensInitPart screensInitPart, ScreensBinding.Init screens, TLPAnalytics analytics, ITLPIAB tlpIab,
    DialogFactory dialogFactory, Future<Unit> noAdsDisabled, IRxVal<bool> unlockedAll, IRxVal<bool> anythingEverPurchased,
    Future<TLPAds> adsF, ImmutableArray<WorldModel> wModels, ModelsInitPart.AllCars cModels, UIClickForwarder noAds,
    Act<bool> setSubscriptionActive, IAPs iaps
  );

  public class ModelsInitPart {
    public record AllCars(ImmutableArray<CarModel> models);
  }

  public class ScreensInitPart {
    public readonly ScreenController sc;
    public readonly bool useParentalGate;
    public readonly IRxRef<WorldModel> selectedWorld;
    readonly SubscriptionsBinding subscriptions;

    public ScreensInitPart(ScreenController sc, bool useParentalGate, IRxRef<WorldModel> selectedWorld, SubscriptionsBinding subscriptions) {
      this.sc = sc; this.useParentalGate = useParentalGate; this.selectedWorld = selectedWorld; this.subscriptions = subscriptions;
    }

    public void buyAllSetActive(bool onUnlockScreens, bool onNoAdsScreen, ScreensBinding.Init screens) {
      // unlockScreens holds only the world and car unlock screens, so the no-ads screen is set by
      // its own flag on the next line.
      foreach (var s in screens.unlockScreens) s.buyAllContent.gameObject.SetActive(onUnlockScreens);
      screens.noAds.buyAllContent.gameObject.SetActive(onNoAdsScreen);
    }

    public SubscriptionsBinding initSubscriptions(IRxVal<bool> subscriptionActive, IRxVal<bool> contactingServer) {
      // The panel is shown while no subscription is active and hidden once one is.
      subscriptionActive.subscribe(active => subscriptions.gameObject.SetActive(!active));
      contactingServer.subscribe(subscriptions.contactingServer.SetActive);
      return subscriptions;
    }
  }
}
