using System.Collections.Generic;
using Assets.Code.MiniGames;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Assets.Code.MiniGames.MiniGamesCfg.MiniGamesButtonType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MiniGamesTests {
  [Fact]
  public void coloringBookOpensTheClickedImageAndIgnoresClicksUntilEnteredAgain() {
    var s = new ColoringScene();
    var changes = new List<DefaultScreen>();
    s.events.subscribe(e => changes.Add(((ScreenEventChangeToScreen) e).screen));
    s.click(1);
    // Two clicks before a frame runs open only the first image. The second click is ignored.
    s.click(2);
    Engine.step();
    var first = Assert.IsType<ColoringScreenBinding.Init>(Assert.Single(changes));
    Assert.Equal(ColoringScene.imagePath(1), first.gameObject.scene.path);
    Assert.Same(first, s.sc.active.value);
    // The book scene stays loaded while an image is open.
    Assert.True(s.book.gameObject.scene.isLoaded);
    // Going back re-enters the book. Clicks are accepted again only after that.
    s.sc.userClickedBack();
    s.click(3);
    Engine.step();
    Assert.Equal(2, changes.Count);
    Assert.Equal(ColoringScene.imagePath(3), changes[1].gameObject.scene.path);
  }

  [Fact]
  public void toggleableClicksAndFlipsThroughAnimating() {
    var t = new MiniGamesScene().card.toggleable;
    var clicks = 0;
    t.click.subscribe(_ => clicks++);
    EventSystem.click(t.gameObject);
    Assert.Equal(1, clicks);
    var forward = t.playForward();
    Assert.Same(forward, t.current);
    // The flip lasts between 0.25 s and 0.55 s. It is still animating at 0.25 s and in state B at
    // 0.55 s, turned 180°.
    Assert.Equal(TwoStateToggleable.State.Animating, t.state);
    Engine.run(0.25f);
    Assert.Equal(TwoStateToggleable.State.Animating, t.state);
    Engine.run(0.3f);
    Assert.Equal(TwoStateToggleable.State.B, t.state);
    Assert.Equal(180, t.transform.localRotation.eulerAngles.y, 3);
    // Rolling back takes the same time and returns to state A at 0°.
    t.rollBack();
    Engine.run(0.55f);
    Assert.Equal(TwoStateToggleable.State.A, t.state);
    Assert.Equal(0, t.transform.localRotation.eulerAngles.y, 3);
  }

  [Fact]
  public void cardsShapesAndHolesInvokeTheirConfiguredEvents() {
    var s = new MiniGamesScene();
    s.card.onMatch();
    Assert.Equal("card matched", s.shown());
    s.card.onMismatch();
    // Events from separate objects within one frame are shown together, joined by a comma.
    s.hole.onShapeMismatchedIntoSlot();
    Assert.Equal("card mismatched, hole mismatched", s.shown());
    s.shape.onShapeReturnedToStartPosition();
    Assert.Equal("shape returned", s.shown());
    // The distance limit is 0.5. The first point lies inside it and the second outside.
    Assert.True(s.holeAndShape.isNear(new Vector3(3.3f, 1.2f, 0), 0.5f));
    Assert.False(s.holeAndShape.isNear(new Vector3(3.5f, 1, 0), 0.5f));
  }

  [Fact]
  public void buttonConfigShowsEachButtonForItsTypes() {
    Assert.Equal(StartScreenSmall, MiniGamesCfg.defaultCfg.miniGamesButtonType);
    var all = new[] { StartScreenSmall, StartScreenLarge, StartScreenSmallAndWorldSelect, StartScreenLargeAndWorldSelect, WorldSelectOnly };
    // Read column by column. WorldSelectOnly shows only in world select, and the two
    // AndWorldSelect types also show their start-screen button.
    Assert.Equal(new[] { true, false, true, false, false }, all.map(b => b.showStartScreenSmallButton()));
    Assert.Equal(new[] { false, true, false, true, false }, all.map(b => b.showStartScreenLargeButton()));
    Assert.Equal(new[] { false, false, true, true, true }, all.map(b => b.showInWorldSelect()));
  }
}
