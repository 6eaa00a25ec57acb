using System;
using System.Linq;
using Assets.Code.Models;
using Assets.Code.Utils;
using com.beltelor.TLPLib.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class FinishTests {
  /// <summary>
  /// Deletes the saved ad key first, so that a cooldown stored by an earlier test cannot carry over
  /// into this scene.
  /// </summary>
  static FinishScene scene() { PlayerPrefs.DeleteKey(FinishScene.adPrefKey); return new FinishScene(); }

  [Fact]
  public void coinClickerCountsEachClickedCoinOnceAndCleansUp() {
    var s = scene();
    var clicker = s.box.coinsToClick;
    var coins = s.respawn(4);
    Assert.Equal(4, coins.Length);
    // Each spawned coin must land within 400 units of the centre on x.
    Assert.All(coins, c => Assert.InRange(c.transform.localPosition.x, -400, 400));
    var start = coins[0].forMovingLocally.localPosition;
    // The coins move on their own, so after 1.5 s the first one has left its start position.
    Engine.run(1.5f);
    Assert.NotEqual(start, coins[0].forMovingLocally.localPosition);
    EventSystem.click(coins[0].gameObject);
    Engine.run(0.5f);
    // A second click on a coin that is already being collected must not count again. The count
    // stays 0 during the collect animation and reaches 1 only 1.2 s after the first click.
    EventSystem.click(coins[0].gameObject);
    Assert.Equal("coin collect", AudioPlayer.source.clip.name);
    Assert.Equal(0, clicker.coinsClicked.value);
    Engine.run(0.7f);
    Assert.Equal(1, clicker.coinsClicked.value);
    Assert.False(coins[0]);
    Assert.Equal(3, s.coins.Length);
    EventSystem.click(coins[1].gameObject);
    // respawn(2) gives 2 new coins. The click just before the respawn is dropped, so the count
    // stays 0 even after the animation time.
    Assert.Equal(3, s.respawn(2).Length + 1);
    Assert.Equal(0, clicker.coinsClicked.value);
    Engine.run(1.5f);
    Assert.Equal(0, clicker.coinsClicked.value);
    clicker.cleanUpUnclickedCoins();
    Assert.Empty(s.coins);
  }

  [Fact]
  public void freeCoinsPopupCloses() {
    var popup = scene().box.freeCoinsPopup;
    EventSystem.click(popup.closeButton.gameObject);
    Assert.False(popup.gameObject.activeSelf);
  }

  [Fact]
  public void adButtonLetsClicksThroughOnlyAfterCooldown() {
    var s = scene();
    EventSystem.click(s.adButton.gameObject);
    Assert.Equal(1, s.adClicksPassed);
    s.ad.resetCooldownTimer();
    Engine.run(1);
    Assert.Equal("00:01", s.adButton.GetComponentInChildren<Text>(true).text);
    Assert.False(s.adButton.transform.Find("Active").gameObject.activeSelf);
    EventSystem.click(s.adButton.gameObject);
    Assert.Equal(1, s.adClicksPassed);
    // A fresh Init that reads the same key also reports the cooldown as running. The cooldown
    // state therefore lives in PlayerPrefs, not in the button.
    Assert.False(new Assets.Code.Screens.LevelFinish.WatchIncentivizedAdButton.Init(s.adButton, FinishScene.adPrefKey, 2000.millis()).adCooldownFinished);
    // A tick count from one second ago in the key ends the cooldown at the next update.
    PlayerPrefs.SetString(FinishScene.adPrefKey, DateTime.Now.AddSeconds(-1).Ticks.ToString());
    Engine.run(1);
    Assert.True(s.adButton.transform.Find("Active").gameObject.activeSelf);
    EventSystem.click(s.adButton.gameObject);
    Assert.Equal(2, s.adClicksPassed);
    s.ad.animateIn();
    Engine.run(0.1f);
    Assert.InRange(s.adButton.transform.localScale.x, 0.1f, 0.9f);
    s.ad.changeShakeState(true);
    Engine.run(0.1f);
    Assert.InRange(s.adButton.transform.eulerAngles.z, -5, -1);
    s.ad.changeShakeState(false);
    Engine.run(1.5f);
    Assert.Equal(0, s.adButton.transform.eulerAngles.z, 3);
  }

  [Fact]
  public void trophiesGoToTheFirstThreePlaces() {
    var rc = scene().rc;
    // Places 1, 2 and 3 get multipliers 3, 2 and 1. Place 4 gets none.
    Assert.Equal(new[] { "3", "2", "1", "none" }, new uint[] { 1, 2, 3, 4 }.Select(p => rc.trophies.trophyByPlace(new FinishPlace(p)).fold("none", t => t.multiplier.ToString())));
    Assert.Equal(3, rc.denominator);
  }
}
