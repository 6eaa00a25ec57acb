/*
 * Connects in-app billing to the game's screens, unlock state and ads. init subscribes to the
 * unlock-all flag, purchase history, the no-ads-disabled future and billing support. Only once
 * billing turns out to be supported does onBillingSupported set prices, button visibility and
 * click handlers. Every purchase goes through the static purchaseItem, which can wait behind the
 * parental gate screen, reports the result to analytics and shows a failure dialog. All services
 * and screens come from the shared args bundle through read-only properties.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Assets.Code.GameType.GameIAPs;
using Assets.Code.Models;
using Assets.Code.Screens;
using Assets.Code.Screens.Dialog;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Factories;
using Assets.Code.Screens.Forwarded;
using Assets.Code.Screens.Unlock;
using Assets.Code.UI;
using com.beltelor.TLPGame.Analytics;
using com.beltelor.TLPGame.AdNetworks;
using com.beltelor.TLPGame.Purchases;
using com.beltelor.TLPGame.tlpiab;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Logger;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using ImmutableArrayExtensions = System.Linq.ImmutableArrayExtensions;
using Object = UnityEngine.Object;

namespace Assets.Code.Init {
  /// <summary>
  /// Subclasses can override init and onBillingSupported and still reach the same services through
  /// the protected properties.
  /// </summary>
  public class PurchasesInitPart {
    protected readonly PurchasesInitPartArgs args;
    protected ScreensInitPart screensInitPart { get { return args.screensInitPart; } }
    protected Screens.ScreensBinding.Init screens { get { return args.screens; } }
    protected TLPAnalytics analytics { get { return args.analytics; } }
    protected ITLPIAB tlpIab { get { return args.tlpIab; } }
    protected DialogFactory dialogFactory { get { return args.dialogFactory; } }
    protected Future<Unit> noAdsDisabled { get { return args.noAdsDisabled; } }
    /// <summary>
    /// These three come from screensInitPart rather than straight from args, so they reflect that
    /// part's current state.
    /// </summary>
    protected ScreenController sc { get { return screensInitPart.sc; } }
    protected bool useParentalGate { get { return screensInitPart.useParentalGate; } }
    protected IRxRef<WorldModel> selectedWorld { get { return screensInitPart.selectedWorld; } }

    public PurchasesInitPart(PurchasesInitPartArgs args) {
      this.args = args;
    }

    public virtual void init() {
      // Runs on each emission; any true value temporarily unlocks every world and car.
      args.unlockedAll.subscribe(unlocked => {
        if (unlocked) unlockAllWorldsAndCars(args.wModels, args.cModels);
      });

      args.anythingEverPurchased.subscribe(purchased => {
        // Ads are removed only after the ads future has completed, so a purchase recorded before
        // the ads exist still takes effect.
        if (purchased) args.adsF.onComplete(ads => ads.suicide());
      });

      noAdsDisabled.onComplete(_ => {
        foreach (var screen in screens.unlockScreens) screen.disableNoAds();
        screens.worldSelect.disableNoAds();
      });

      // billingSupported yields an Option; the foreach calls onBillingSupported only when it holds
      // a value, so with no billing no purchase button gets a handler.
      tlpIab.billingSupported.onComplete(supportedOpt => {
        foreach (var supported in supportedOpt)
          onBillingSupported(supported, args.cModels, args.wModels, args.noAds);
      });

      // Reads the selected world at click time, not at subscription time.
      screens.worldUnlock.watchAd.onClick.subscribe(_ =>
        analytics.report(new AE_UIButtonClick("Watch Ad", selectedWorld.value.name))
      );
    }

    protected virtual void onBillingSupported(
      ITLPSupportedIAB iab, ModelsInitPart.AllCars cModels, ImmutableArray<WorldModel> wModels,
      UIClickForwarder noAds
    ) {
      initSubscriptions(iab, cModels, wModels, args.setSubscriptionActive);

      args.unlockedAll.subscribe(unlocked => {
        // Buy-all stays hidden if everything was unlocked at once or piece by piece; for example,
        // unlockedAll false with every world and car unlocked still gives show = false.
        var show = !unlocked && !unlockedEverythingSeparately(wModels, cModels);
        screensInitPart.buyAllSetActive(show, show, args.screens);
      });

      // One state object for the full-game IAP supplies the price on every unlock screen.
      var iap = iab.getState(args.iaps.fullGame);
      foreach (var unlockScreen in screens.unlockScreens)
        unlockScreen.setAllContentPrice(iap);

      foreach (var unlockScreen in screens.unlockScreens)
        unlockScreen.buyOneItem.gameObject.SetActive(shouldEnableBuyItem(unlockScreen.screenType));

      screens.worldUnlock.onBecomeActiveObs.subscribe(_ => iab.trackStoreView());
      screens.worldUnlock.buyOneItem.onClick.subscribe(_ => {
        // Clicks are ignored while the parental gate is the active screen.
        if (screensInitPart.sc.active.value == screens.parentalGate) return;
        
        // The world is captured before the purchase, so on success the bought world is reselected
        // even if the selection changed while the purchase was pending.
        var world = selectedWorld.value;
        analytics.report(new AE_UIButtonClick("Buy World", world.name));

        PurchasesInitPart
          .purchaseItem(
            sc, useParentalGate, this.analytics, iab, world.binding.iapData,
            this.args.screens, dialogFactory
          )
          .onComplete(success => {
            if (success) {
              selectedWorld.value = world;
              // Unwinds to world select before moving forward, which leaves car select directly
              // above world select.
              sc.backTo(screens.worldSelect);
              sc.goToNextScreen(screens.carSelect.value);
            }
          });
      });

      // Each screen passes its own buyAllContentHasPrice flag; the foreach variable is captured
      // fresh for each iteration.
      foreach (var s in screens.buyWholeGameScreens)
        s.buyAllContent.onClick.subscribe(
          _ => buyAllClicked(iab, s.buyAllContentHasPrice)
        );
      screens.noAds.onBecomeActiveObs.subscribe(_ => iab.trackStoreView());

      screens.carSelect.subscribe(init => {
        Option<ISubscription> subOpt = Option<ISubscription>.None;
        init.onBecomeActiveObs
          .subscribe((_, sub) => {
            foreach (var s in subOpt) s.unsubscribe();
            subOpt = sub.some();
          });
      });

      noAds.onClick.subscribe(_ => {
        if (sc.active.value == screens.parentalGate) return;
        
        analytics.report(new AE_UIButtonClick("No-ads-button"));
        // When buy-all is visible, the no-ads screen is opened so the player can choose; otherwise
        // no-ads is bought directly.
        if (PurchasesInitPart.buyAllGetActive(args.screens))
          sc.goToNextScreen(screens.noAds);
        else
          PurchasesInitPart.buyNoAds(
            iab, useParentalGate, this.analytics, sc, args.iaps.noAds,
            screens, dialogFactory
          );
      });

      screens.noAds.buyOneItem.onClick.subscribe(_ => {
        analytics.report(new AE_UIButtonClick("No-ads-buy"));
        PurchasesInitPart.buyNoAds(
          iab, useParentalGate, this.analytics, sc, args.iaps.noAds,
          screens, dialogFactory
        );
      });
      screens.noAds.setItemPrice(iab.getState(args.iaps.noAds));
    }

    void initSubscriptions(
      ITLPSupportedIAB iab, ModelsInitPart.AllCars cModels,
      ImmutableArray<WorldModel> wModels, Act<bool> setSubscriptionActive
    ) {
      var factoryOpt = SubscriptionHandler.factory;
      factoryOpt = Option<SubscriptionHandler.Factory>.None;
      foreach (var factory in factoryOpt) {
        var plans = args.iaps.subscriptionPlans.plans
          .Select(iap => factory(iab, iap))
          .ToImmutableList();

        var subscriptionActive = RxVal
          .anyOf(plans.Select(a => a.subscriptionActive), true);
        var contactingServer = RxVal
          .anyOf(plans.Select(a => a.contactingServer), true);

        var subs = screensInitPart.initSubscriptions(subscriptionActive, contactingServer);

        // An active subscription has the same effect as unlockedAll plus a past purchase:
        // everything is unlocked and the ads are removed.
        subscriptionActive.subscribe(active => {
          if (active) {
            unlockAllWorldsAndCars(wModels, cModels);
            args.adsF.onComplete(ads => ads.suicide());
          }
        });

        // Pairs each plan with its button; these purchases pass false for the parental gate, while
        // authorize clicks below go through the gate.
        foreach (
          var t in new[] {
            F.t(args.iaps.subscriptionPlans.plan0, subs.subButton1),
            F.t(args.iaps.subscriptionPlans.plan1, subs.subButton2),
            F.t(args.iaps.subscriptionPlans.plan2, subs.subButton3),
          }
        )
          t._2.onClick.subscribe(
            _ => purchaseItem(
              sc, false, this.analytics, iab, t._1, screens, dialogFactory
            )
          );
        subs.authorizeClicked.subscribe(_ => 
          sc.goToNextScreen(screens.parentalGate.show(() => subs.authorize(), "subscription-authorize"))
        );
        subscriptionActive.subscribe(setSubscriptionActive);
      }
    }

    /// <summary>
    /// Only CarUnlock depends on IAPOptions.useUnlockCar; every other screen type always shows its
    /// buy-one-item button.
    /// </summary>
    static bool shouldEnableBuyItem(ScreensEnum type) {
      switch (type) {
        case ScreensEnum.CarUnlock:
          return IAPOptions.useUnlockCar;
        default:
          return true;
      }
    }

    /// <summary>
    /// When the screen shows no price, a store view is tracked just before the purchase starts.
    /// </summary>
    protected void buyAllClicked(ITLPSupportedIAB iab, bool priceIsShown) {
      if (sc.active.value == screens.parentalGate) return;
      
      analytics.report(new AE_UIButtonClick("Buy All", sc.active.value.analyticsScreenName()));

      var fullGameIap = args.iaps.fullGame;
      purchaseItem(
        sc, useParentalGate, this.analytics, iab, fullGameIap, screens, dialogFactory,
        () => {
          if (!priceIsShown) iab.trackStoreView();
        }).onComplete(success => {
        if (success) sc.backTo(screens.worldSelect);
      });
    }

    /// <summary>
    /// Returns init data for iOS, or for Android only when Parts.openiab is set and the public key
    /// is non-empty; on any other platform it returns none.
    /// </summary>
    public static Option<TLPIAB.InitData> iabOptions() {
      switch (Application.platform) {
        case RuntimePlatform.IPhonePlayer:
          return F.some(new TLPIAB.InitData(TLPIAB.IOSInitData.instance));
        case RuntimePlatform.Android when Parts.openiab:
          var opt = GeneratedBuildInfo.androidPublicKey.nonEmptyOpt()
            .map(key => new TLPIAB.InitData(new TLPIAB.AndroidInitData(key)));
          // An empty key gives none, so billing setup on Android is skipped and the empty key is
          // only logged.
          if (opt.isNone) Log.d.error("Null or empty android public key!");
          return opt;
      }

      return F.none<TLPIAB.InitData>();
    }

    /// <summary>
    /// Unlocks are temporary, so they come from unlockedAll or an active subscription rather than
    /// being stored as a purchase.
    /// </summary>
    static void unlockAllWorldsAndCars(ImmutableArray<WorldModel> wModels, ModelsInitPart.AllCars allCars) {
      foreach (var model in wModels) model.unlockTemporary();
      foreach (var c in allCars.models) c.unlockTemporary();
    }
    
    static bool unlockedEverythingSeparately(
      ImmutableArray<WorldModel> wModels, ModelsInitPart.AllCars cModels
    ) => 
      isEveryWorldUnlocked(wModels) && isEveryCarUnlocked(cModels);
    
    protected static bool isEveryWorldUnlocked(ImmutableArray<WorldModel> wModels) =>
      wModels.All(w => w.isUnlocked);

    /// <summary>
    /// Cars expose isUnlocked as a reactive value, so its current value is read; worlds have a
    /// plain bool. An empty list counts as all unlocked.
    /// </summary>
    protected static bool isEveryCarUnlocked(ModelsInitPart.AllCars cModels) => 
      cModels.models.All(c => c.isUnlocked.value);

    /// <summary>
    /// The future completes with true only when iab.purchase yields a value. beforePurchase runs
    /// inside ch, so with the gate it waits until the gate calls ch.
    /// </summary>
    public static Future<bool> purchaseItem(
      ScreenController sc, bool parentalGate, TLPAnalytics analytics, ITLPSupportedIAB iab, IAP iap, ScreensBinding.Init screens, DialogFactory factory, Action beforePurchase = null
    ) => Future.a<bool>(promise => {
      var ch = new Action(() => {
        beforePurchase?.Invoke();
        var f = iab.purchase(iap);
        f.onComplete(opt => {
          analytics.report(new AE_IAPPurchase(iap.uniqueId, opt.isSome));
          // Shows a short failure dialog when the purchase yields nothing, then still completes
          // the promise with false.
          if (opt.isNone) factory
            .createShortInfo(
              "Purchase failed\nPlease try again later.", "Close",
              ModalDialog.ButtonColor.ORANGE
            );
          promise.complete(opt.isSome);
          // Consumables are consumed only on success, because the foreach over an empty Option
          // does nothing, and only after the promise has completed.
          if (iap.type == IAP.Type.Consumable)
            foreach (var r in opt) r.consume();
        });
      });
      // The gate gets a label built from the IAP's uniqueId, for example purchase-item- followed
      // by that id.
      if (parentalGate)
        sc.goToNextScreen(screens.parentalGate.show(
          ch, $"purchase-item-{iap.uniqueId}"
        ));
      else
        ch();
    });

    static void buyNoAds(
      ITLPSupportedIAB iab, bool useParentalGate, TLPAnalytics analytics, ScreenController sc, NoAdsIAP noAds, ScreensBinding.Init screens, DialogFactory factory
    ) {
      PurchasesInitPart.purchaseItem(
        sc, useParentalGate, analytics, iab, noAds, screens, factory
      ).onComplete(success => {
        // On success, leaves the current screen as if the player pressed back.
        if (success) sc.userClickedBack();
      });
    }

    /// <summary>
    /// Reads the visibility that buyAllSetActive applies in onBillingSupported; before that runs,
    /// it reflects the button's initial state.
    /// </summary>
    static bool buyAllGetActive(Screens.ScreensBinding.Init screens) => 
      screens.worldUnlock.buyAllContent.gameObject.activeSelf;
  }
}
