/*
 * Builds a mini-games scene in code: a flippable memory card, a draggable shape and a hole. Each
 * of their events is a SetActiveCodeEvent that turns on a hidden child of Marks named after the
 * event. main clicks the card and plays its flip tweens forward and back, sampling state mid-way
 * and after the end. It then fires every event callback and prints which marks appeared. Finally
 * it checks HoleAndShape.isNear at three points and prints the mini-game button flags.
 */
using System;
using System.Linq;
using Assets.Code.MiniGames;
using Assets.modules.code_events.Events;
using com.beltelor.TLPLib.Reactive;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// A memory card, a shape with its hole, each event configured to show a mark object.
public class MiniGamesScene {
  public MemoryCard card;
  public Shape shape;
  public Hole hole;
  public HoleAndShape holeAndShape;
  /// <summary>
  /// Parent of one inactive mark per configured event; shown() reads which marks are on and then
  /// hides them all again.
  /// </summary>
  public GameObject marks;

  public MiniGamesScene() {
    SceneManager.register("Assets/Scenes/MiniGames.unity", () => {
      var root = Host.go("MiniGames", active: false);
      marks = Host.go("Marks", root.transform);
      // Each call creates a new inactive mark object, so every event gets its own mark even when
      // two share a name pattern.
      CodeEvent[] ev(string name) => new CodeEvent[] { new SetActiveCodeEvent { target = Host.go(name, marks.transform, false), active = true } };
      // A local-rotation tween to y degrees over 0.5 s. It does not autoplay and is not killed on
      // completion, so the toggle can replay it in either direction.
      DOTweenAnimation flip(GameObject g, float y) => Host.add<DOTweenAnimation>(g,
        ("animationType", DOTweenAnimation.AnimationType.LocalRotate), ("endValueV3", new Vector3(0, y, 0)),
        ("duration", 0.5f), ("autoPlay", false), ("autoKill", false));
      var cardGo = Host.go("Card", root.transform);
      var toggle = Host.add<TwoStateToggleable>(cardGo);
      // Forward turns the card to 180 degrees and backwards returns it to 0.
      Host.set(toggle, "_transitionForward", flip(cardGo, 180));
      Host.set(toggle, "_transitionBackwards", flip(cardGo, 0));
      card = Host.add<MemoryCard>(cardGo, ("_toggleable", toggle), ("_spawnCarInto", cardGo.transform),
        ("_onMatch", ev("card matched")), ("_onMismatch", ev("card mismatched")));
      shape = Host.add<Shape>(Host.go("Shape", root.transform),
        ("_onShapeDragStarted", ev("shape drag started")), ("_onShapeMatchedIntoSlot", ev("shape matched")),
        ("_onShapeMismatchedIntoSlot", ev("shape mismatched")), ("_onShapeDragEndedNotOnASlot", ev("shape dropped off slot")),
        ("_onShapeReturnedToStartPosition", ev("shape returned")));
      var holeGo = Host.go("Hole", root.transform);
      // main measures its three test points against this position.
      holeGo.transform.position = new Vector3(3, 1, 0);
      hole = Host.add<Hole>(holeGo, ("_onShapeMatchedIntoSlot", ev("hole matched")), ("_onShapeMismatchedIntoSlot", ev("hole mismatched")));
      holeAndShape = new HoleAndShape(shape, hole);
      root.SetActive(true);
    });
    SceneManager.LoadScene("MiniGames");
  }

  public string shown() {
    // Without includeInactive only active marks are found; the Marks transform itself is excluded
    // by the filter.
    var on = marks.GetComponentsInChildren<Transform>().Where(t => t != marks.transform).Select(t => t.name).ToArray();
    // Hides every mark, including inactive ones, so the next fire() reports only what its own
    // event turned on.
    foreach (var t in marks.GetComponentsInChildren<Transform>(true)) if (t != marks.transform) t.gameObject.SetActive(false);
    return on.Length == 0 ? "nothing" : string.Join(", ", on);
  }

  public static void main() {
    var s = new MiniGamesScene();
    var t = s.card.toggleable;
    t.click.subscribe(_ => Console.WriteLine("  card click emitted"));
    Console.WriteLine("click card");
    EventSystem.click(t.gameObject);
    // Samples at 0.25 s, mid-way through the 0.5 s flip, and again at 0.55 s, just after it ends.
    void run(string what, Func<Tween> f) {
      var tween = f();
      Console.WriteLine($"{what}: state {t.state}, current is this tween: {t.current == tween}");
      Host.frames(0.25f);
      Console.WriteLine($"  after 0.25 s: state {t.state}, rotation {t.transform.localRotation.eulerAngles}");
      Host.frames(0.3f);
      Console.WriteLine($"  after 0.55 s: state {t.state}, rotation {t.transform.localRotation.eulerAngles}");
    }
    run("playForward", t.playForward);
    run("rollBack", t.rollBack);
    void fire(string what, Action a) { a(); Console.WriteLine($"{what} -> {s.shown()}"); }
    fire("card onMatch", s.card.onMatch);
    fire("card onMismatch", s.card.onMismatch);
    fire("shape onShapeDragStarted", s.shape.onShapeDragStarted);
    fire("shape onShapeMatchedIntoSlot", s.shape.onShapeMatchedIntoSlot);
    fire("shape onShapeMismatchedIntoSlot", s.shape.onShapeMismatchedIntoSlot);
    fire("shape onShapeDragEndedNotOnASlot", s.shape.onShapeDragEndedNotOnASlot);
    fire("shape onShapeReturnedToStartPosition", s.shape.onShapeReturnedToStartPosition);
    fire("hole onShapeMatchedIntoSlot", s.hole.onShapeMatchedIntoSlot);
    fire("hole onShapeMismatchedIntoSlot", s.hole.onShapeMismatchedIntoSlot);
    // The points lie 0, about 0.36 and 1 unit from the hole at (3, 1, 0), tested against a 0.5
    // radius.
    foreach (var p in new[] { new Vector3(3, 1, 0), new Vector3(3.3f, 1.2f, 0), new Vector3(4, 1, 0) })
      Console.WriteLine($"shape at {p}: near hole at {s.hole.transform.position} within 0.5: {s.holeAndShape.isNear(p, 0.5f)}");
    foreach (MiniGamesCfg.MiniGamesButtonType b in Enum.GetValues(typeof(MiniGamesCfg.MiniGamesButtonType)))
      Console.WriteLine($"button {b}: start screen small {b.showStartScreenSmallButton()}, large {b.showStartScreenLargeButton()}, world select {b.showInWorldSelect()}");
    Console.WriteLine($"default config: {MiniGamesCfg.defaultCfg.miniGamesButtonType}");
  }
}
