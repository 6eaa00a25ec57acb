/*
 * Builds a coloring book scene in code and drives it from the command line. The constructor
 * registers a builder for each image scene and one for the book, loads the book, and starts a
 * ScreenController on the book screen. The book, the controller and main's printer all share the
 * events subject. Each book button carries a scene reference to its image's path. main treats each
 * argument as either "back" or a comma-separated list of 1-based image numbers to click, then
 * prints the loaded scenes and the active screen.
 */
using System;
using System.Linq;
using Assets.Code.MiniGames;
using Assets.Code.Screens;
using Assets.Code.Screens.Events;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// The coloring book scene, one scene per coloring image, and the screen controller that takes the book's events.
public class ColoringScene {
  public const string bookPath = "Assets/Scenes/ColoringBook.unity";
  /// <summary>
  /// Images are numbered from 1, so imagePath(2) ends in "Image2.unity".
  /// </summary>
  public static string imagePath(int i) => $"Assets/Scenes/Coloring/Image{i}.unity";

  public readonly Subject<ScreenEvent> events = new Subject<ScreenEvent>();
  public readonly ScreenController sc;
  public readonly ColoringBookBinding.Init screen;
  /// <summary>
  /// Assigned only inside the book builder registered in the constructor, so it stays null until
  /// the book scene has been loaded.
  /// </summary>
  public ColoringBookBinding book;

  public ColoringScene(int images = 3) {
    for (var i = 1; i <= images; i++) {
      // A for-loop variable is shared by all iterations, so lambdas capturing i would all see the
      // final value (4 for three images); the per-iteration copy keeps each scene on its own
      // number.
      var n = i;
      SceneManager.register(imagePath(n), () => Host.add<ColoringScreenBinding>(Host.go($"Coloring Image{n}")));
    }
    SceneManager.register(bookPath, () => {
      var root = Host.go("ColoringBook", active: false);
      // Range(1, images) yields 1..images, so the button named "Image i" points at imagePath(i).
      var refs = Enumerable.Range(1, images).Select(i => {
        var r = new ColoringBookBinding.ClickableColoringScreenRef();
        Host.set(r, "_button", Host.add<UIClickForwarder>(Host.go($"Image {i}", root.transform)));
        return Host.set(r, "_sceneRef", Host.set(new ColoringScreenRef(), "_scenePath", imagePath(i)));
      }).ToArray();
      book = Host.add<ColoringBookBinding>(root, ("_colorableImages", refs));
      root.SetActive(true);
    });
    SceneManager.LoadScene(bookPath);
    sc = new ScreenController(events);
    // Must follow LoadScene, because book is only set by the builder that loading the book scene
    // runs.
    screen = new ColoringBookBinding.Init(book, events, Host.set(new RuntimeSceneRef(), "_scenePath", bookPath));
    sc.goToNextScreen(screen);
  }

  /// <summary>
  /// Image numbers are 1-based, so click(1) presses the button at index 0.
  /// </summary>
  public void click(int image) => EventSystem.click(book.colorableImages[image - 1].button.gameObject);

  public static void main(string[] args) {
    var s = new ColoringScene();
    s.events.subscribe(e => {
      // Assumes every event is a ScreenEventChangeToScreen; any other event type makes the cast
      // throw InvalidCastException.
      var to = ((ScreenEventChangeToScreen) e).screen;
      Console.WriteLine($"  event: change to {to.screenType} of {to.associatedScene.get.sceneRef.scenePath} ({to.gameObject.name})");
    });
    Console.WriteLine($"screen: {s.sc.active.value.screenType}");
    foreach (var arg in args) {
      if (arg == "back") {
        s.sc.userClickedBack();
        Console.WriteLine($"back -> screen: {s.sc.active.value.screenType}");
        continue;
      }
      foreach (var i in arg.Split(',')) {
        Console.WriteLine($"click image {i}");
        // int.Parse throws FormatException on an entry that is not a number, such as an empty
        // piece from "1,,2".
        s.click(int.Parse(i));
      }
      // One step runs after the whole batch of clicks, so the printed scene list reflects all
      // loads they triggered.
      Engine.step();
      Console.WriteLine($"  scenes loaded: {string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(k => SceneManager.GetSceneAt(k).name))}; screen: {s.sc.active.value.screenType}");
    }
  }
}
