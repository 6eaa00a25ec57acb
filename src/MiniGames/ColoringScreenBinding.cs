/*
 * Defines the coloring mini-game screen. Its Init is a MiniGameColoring screen whose game object
 * is the binding's own, and whose associated scene is always present, built from the scene
 * reference passed in.
 */
using System;
using Assets.Code.Screens;
using Assets.Code.Screens.enums;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Functional;
using UnityEngine;

namespace Assets.Code.MiniGames {
  public class ColoringScreenBinding : ScreenBehaviour {
    public class Init : DefaultScreen {
      readonly ColoringScreenBinding backing;
      public override Option<IScreenAssociatedScene> associatedScene { get; }
      public override GameObject gameObject => backing.gameObject;

      public Init(ColoringScreenBinding backing, ColoringScreenRef sceneRef) : base(ScreensEnum.MiniGameColoring) {
        this.backing = backing;
        // The cast types the option as IScreenAssociatedScene, so it matches the overridden
        // property.
        associatedScene = F.some((IScreenAssociatedScene) new ScreenAssociatedScene(sceneRef));
      }
    }
  }

  [Serializable]
  public class ColoringScreenRef : RuntimeSceneRefWithComponent<ColoringScreenBinding> {}

  public class MiniGamesScreen : ScreenBehaviour {}
}
