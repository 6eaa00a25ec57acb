/*
 * Drives the coloring book screen, where each configured picture button loads its coloring scene
 * and then switches to that coloring screen. The Init screen object merges the click streams of
 * every button into one subscription tied to the book's game object. A flag lets only the first
 * click act, and nothing more happens until onEnter clears the flag. The scene is loaded
 * additively, and the screen change is pushed only after loading completes, with the loaded
 * binding and its scene ref.
 */
using System;
using Assets.Code.Screens;
using Assets.Code.Screens.audio;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Events;
using com.beltelor.TLPGame.Components;
using com.beltelor.TLPGame.Extensions;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Code.MiniGames {
  public class ColoringBookBinding : ScreenBehaviour {
    [Serializable] public class ClickableColoringScreenRef : ClickableRuntimeSceneRef<ColoringScreenRef> {}

    #pragma warning disable 169, 649
    [SerializeField, NonEmpty, NotNull]
    ClickableColoringScreenRef[] _colorableImages;
    public ClickableColoringScreenRef[] colorableImages => _colorableImages;

    public class Init : DefaultScreen, IUsableScreen {
      private readonly ColoringBookBinding backing;

      public override Option<IScreenAssociatedScene> associatedScene { get; }
      public override bool useBackground => false;
      public override GameObject gameObject => backing.gameObject;

      /// <summary>
      /// Set by the first accepted click and cleared in onEnter. While it is set, later clicks are
      /// ignored, so a fast double tap cannot start two additive loads or push two screen changes.
      /// </summary>
      private bool coloringScreenActive;

      public Init(ColoringBookBinding backing, com.beltelor.TLPLib.Reactive.IObserver<ScreenEvent> eventStream, RuntimeSceneRef sceneRef)
      : base(ScreensEnum.MiniGameColoringBook) {
        this.backing = backing;
        associatedScene = F.some((IScreenAssociatedScene) new ScreenAssociatedScene(sceneRef));

        // Each button's clicks are mapped to that button's scene ref and joined into one stream,
        // whose subscription is tied to backing.gameObject.
        backing._colorableImages
          .map(colorableImage => colorableImage.button.onClick
           .map(_ => colorableImage.sceneRef)
          ).joinAll()
          .subscribeWhileAlive(
            backing.gameObject,
            scene => {
          if (coloringScreenActive) return;
          coloringScreenActive = true;
          // The event is pushed inside onComplete because ColoringScreenBinding.Init needs the
          // binding that the finished load supplies.
          scene.load(LoadSceneMode.Additive)
            .onComplete(binding => eventStream.push(new ScreenEventChangeToScreen(new ColoringScreenBinding.Init(binding, scene))));
        });
      }

      public override void onEnter() {
        base.onEnter();
        // Re-arms the click guard so that another picture can be chosen after coming back to the
        // book.
        coloringScreenActive = false;
      }
    }
  }

  [Serializable]
  public class ColoringBookSceneRef : RuntimeSceneRefWithComponent<ColoringBookBinding> {
  }
}
