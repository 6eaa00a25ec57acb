/*
 * Drives a PurchasesScene fixture with clicks and timed holds, then checks the active screen, the
 * reported analytics events, the open dialogs and the ads and unlock state. Each test builds a
 * fresh scene. Tests that expect a purchase to succeed call letNextPurchaseThrough before holding
 * the parental gate.
 */
using System.Linq;
using Assets.Code.Init;
using Assets.Code.Screens;
using com.beltelor.TLPGame.Analytics;
using UnityEngine;
using Xunit;

public class PurchasesTests {
  [Fact]
  public void boughtWorldIsSelectedAndOpensCarSelectAfterTheGate() {
    var s = new PurchasesScene();
    s.click("world-2");
    s.click("buy-world");
    // The buy click opens the parental gate first, and the gate's analytics name includes the item
    // id.
    Assert.Equal("ParentalGate-purchase-item-world_desert", s.sc.active.value.analyticsScreenName());
    s.iab.letNextPurchaseThrough();
    // A 3.5-second hold passes the gate and completes the purchase, and the new world ends up
    // selected.
    s.hold(3.5f);
    Assert.Same(s.screens.carSelect.value, s.sc.active.value);
    Assert.Equal("Desert", s.selectedWorld.value.name);
    Assert.Equal(new AnalyticsEvent[] { new AE_UIButtonClick("Buy World", "Desert"), new AE_IAPPurchase("world_desert", true) }, s.analytics.reported);
    // Going back from car select lands on world select, skipping both the gate and the unlock
    // screen.
    s.sc.userClickedBack();
    Assert.Same(s.screens.worldSelect, s.sc.active.value);
  }

  [Fact]
  public void buyAllNotBoughtShowsTheFailureAndTracksTheUnpricedStoreView() {
    var s = new PurchasesScene();
    s.click("world-2");
    s.click("buy-all");
    // No purchase was let through, so it fails after the gate and the unlock screen stays active.
    s.hold(3.5f);
    Assert.Same(s.screens.worldUnlock, s.sc.active.value);
    Assert.Equal(3, s.iab.storeViews);
    Assert.Equal(new AnalyticsEvent[] { new AE_UIButtonClick("Buy All", "WorldUnlock"), new AE_IAPPurchase("full_game", false) }, s.analytics.reported);
    // Dialogs are rendered as "message | button (colour)".
    Assert.Equal(new[] { "Purchase failed Please try again later. | Close (ORANGE)" }, s.openDialogs());
    s.click("close");
    Assert.Empty(s.openDialogs());
  }

  [Fact]
  public void noAdsGoesToItsScreenWhileBuyAllIsShownElseBuysAtOnce() {
    var s = new PurchasesScene();
    s.click("no-ads");
    Assert.Same(s.screens.noAds, s.sc.active.value);
    s.click("buy-no-ads");
    s.iab.letNextPurchaseThrough();
    s.hold(3.5f);
    Assert.Same(s.screens.worldSelect, s.sc.active.value);
    // With unlockAll the buy-all content is hidden, so no-ads skips its own screen and goes
    // straight to the gate.
    s = new PurchasesScene(unlockAll: true);
    s.click("no-ads");
    Assert.Equal("ParentalGate-purchase-item-no_ads", s.sc.active.value.analyticsScreenName());
  }

  [Fact]
  public void watchAdReportsTheSelectedWorld() {
    var s = new PurchasesScene();
    s.click("world-3");
    s.click("watch-ad");
    // Single() also proves the click is the only event reported; world-3 is Arctic.
    Assert.Equal(new AE_UIButtonClick("Watch Ad", "Arctic"), s.analytics.reported.Single());
  }

  [Fact]
  public void gateNeedsTheFullHoldAndCloseLeavesWithoutBuying() {
    var s = new PurchasesScene();
    s.click("world-2");
    s.click("buy-world");
    s.hold(2.5f);
    // Two 2.5-second holds, five seconds in total, still leave the gate open.
    s.hold(2.5f);
    Assert.Same(s.screens.parentalGate, s.sc.active.value);
    s.click("close");
    Assert.Same(s.screens.worldUnlock, s.sc.active.value);
    // Only the Buy World click is reported, so closing the gate records no purchase event.
    Assert.Single(s.analytics.reported);
  }

  [Fact]
  public void unlockAllPurchasesBeforeAndNoAdsDisabledSetTheStart() {
    Assert.True(new PurchasesScene().ads.adsOn);
    var s = new PurchasesScene(unlockAll: true, boughtBefore: true, noAdsDisabled: true);
    Assert.True(s.worlds.All(w => w.isUnlocked) && s.cars.models.All(c => c.isUnlocked.value));
    Assert.False(s.screens.worldUnlock.buyAllContent.gameObject.activeSelf);
    Assert.False(s.ads.adsOn);
    Assert.False(s.noAds.gameObject.activeSelf);
    s.click("world-2");
    Assert.Same(s.screens.carSelect.value, s.sc.active.value);
  }

  [Fact]
  public void iabOptionsNeedAnAndroidKey() {
    // Android gives no options, iPhone gives options, and other platforms fall back to none.
    Application.platform = RuntimePlatform.Android;
    Assert.True(PurchasesInitPart.iabOptions().isNone);
    Application.platform = RuntimePlatform.IPhonePlayer;
    Assert.True(PurchasesInitPart.iabOptions().isSome);
    Application.platform = RuntimePlatform.LinuxPlayer;
    Assert.True(PurchasesInitPart.iabOptions().isNone);
  }
}
