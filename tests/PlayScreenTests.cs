using System.Collections.Generic;
using System.Linq;
using Assets.Code.Constants.Testing;
using Assets.Code.Screens;
using Assets.Code.Screens.Bindings;
using Assets.Code.Screens.Events;
using Code.LevelBlocks;
using com.beltelor.TLPLib.Components.DebugConsole;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayScreenTests {
  [Fact]
  public void drivesFromStartCollectingCoinsAndStarsToFinish() {
    var s = new LevelScene(2, 1);
    Assert.Equal(new Vector3(0, 0, 1), s.car.transform.position);
    s.drive(10);
    var d = s.result.get;
    // A level with 2 coins and 1 star is won with both collected after 3.5 s and about 35 units,
    // roughly 10 units a second.
    Assert.Equal((true, 2, 1), (d.won, d.coins, d.stars));
    Assert.Null(GameObject.Find("/Level/Coin 1"));
    Assert.Equal(3.5f, d.playTime, 0.05f);
    Assert.Equal(35, d.distance, 0.5f);
    // The camera follows the car's x to within 2 units.
    Assert.Equal(s.car.body.position.x, s.level.camera.transform.position.x, 2f);
  }

  [Fact]
  public void fallRevivesThroughPopupOrLoses() {
    var s = new LevelScene();
    s.drive(1.5f);
    s.fall(true);
    // Reviving puts the car at (20, 0), playing again, with the time scale back at 1.
    Assert.Equal((new Vector2(20, 0), PlayScreen.PlayState.PLAYING, 1f), (s.car.body.position, s.level.playState.value, Time.timeScale));
    s.car.canRevive = false;
    s.car.lost = true;
    s.drive(0.1f);
    // With no revive left, losing hides the popup and ends the run as not won.
    Assert.Equal((false, PlayScreen.PlayState.LOST, false), (s.popup.gameObject.activeSelf, s.level.playState.value, s.result.get.won));
  }

  [Fact]
  public void blocksJoinAndGiveSpawnRevivePointsAndDeathLine() {
    var s = new LevelScene(0, 0, blocks: true);
    var blocks = Enumerable.Range(0, 2).SelectMany(i => SceneManager.GetSceneAt(i).findObjectsOfTypeAll<LevelBlockBinding>());
    // Blocks across the two loaded scenes start 13 apart, at 0, 13 and 26.
    Assert.Equal(new[] { 0f, 13, 26 }, blocks.Select(b => b.startPos.position.x).OrderBy(x => x));
    Assert.Equal(new Vector3(1, 1, 1), s.car.transform.position);
    s.drive(2);
    Assert.Equal(-6, s.lvl.bottomLineY);
    s.fall(true);
    // The car revives at x 27 in the third block, below that block's bottom line of -6.
    Assert.Equal(new Vector2(27, -7), s.car.body.position);
  }

  [Fact]
  public void pausePanelPushesRestartAndHome() {
    var s = new LevelScene();
    var events = new List<ScreenEvent>();
    s.events.subscribe(events.Add);
    EventSystem.click(s.ui.pauseButton.gameObject);
    var panel = s.ui.GetComponentInChildren<PausePanelBinding>();
    EventSystem.click(panel.restart.gameObject);
    EventSystem.click(panel.home.gameObject);
    Assert.Equal(new ScreenEvent[] { ScreenEventRestartClicked.instance, ScreenEventHomeClicked.instance }, events);
  }

  [Fact]
  public void controlsTiltKeysConsoleAndDispose() {
    var s = new LevelScene();
    var l = s.level;
    PlayScreen.Init.LevelInit initialized = null;
    PlayScreen.onPlayScreenInitialized(i => initialized = i);
    l.setControlsActive(false, true, true);
    s.drive(0.5f);
    // With the first control flag off, the car does not move on x after 0.5 s.
    Assert.Equal((0f, false), (s.car.body.velocity.x, l.getActiveControls._1));
    l.setControlsActive(true, true, true);
    Input.acceleration = new Vector3(3, 0);
    s.drive(0.5f);
    Input.acceleration = Vector3.zero;
    // A sideways acceleration of 3 leaves the car tilted to -45° after 0.5 s.
    Assert.Equal(-45, s.car.transform.eulerAngles.z, 0.01f);
    TestingShortcuts.enabled = true;
    Input.keysDown.Add(KeyCode.G);
    // Two frames at 60 fps with G held and shortcuts enabled make the level lose.
    Engine.run(2 / 60f);
    TestingShortcuts.enabled = false;
    EventSystem.click(s.popup.close.gameObject);
    Assert.False(s.result.get.won);
    DConsole.instance.show();
    // The console command finishes the level with 111 coins.
    DConsole.instance.run("PlayScreen/Finish");
    Assert.Equal(111, s.result.get.coins);
    l.Dispose();
    // Dispose reports the init, clears the instance, destroys the UI, loads the Empty scene and
    // removes the console commands.
    Assert.Equal((l, false, false, "Empty"), (initialized, PlayScreen.instance.isSome, (bool) s.ui, SceneManager.GetActiveScene().name));
    Assert.Empty(DConsole.instance.commandNames);
  }
}
