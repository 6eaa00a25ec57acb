/*
 * Builds the in-play controls. A hold button reports whether it is pressed, and PlayUI's Init
 * turns that button and the device tilt into car input and toggles pause through a panel.
 * StandardPlayUI also shows the go button only while go is enabled, and RCPlayUI adds a
 * finish-place stream. The other world variants pass their parameters on to these bases.
 */
using Assets.Code.Advanced;
using Assets.Code.Cars;
using Assets.Code.Models;
using Assets.Code.Screens.Bindings;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using P = Assets.Code.Screens.PlayUI.StandardPlayUI.StandardPlayUIConstructorParams;

namespace Assets.Code.Screens.PlayUI {
  public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    /// <summary>
    /// True from pointer down to pointer up on this UI element.
    /// </summary>
    public bool held { get; private set; }
    public void OnPointerDown(PointerEventData e) => held = true;
    public void OnPointerUp(PointerEventData e) => held = false;
  }

  public class PlayUI : MonoBehaviour {
    public enum PauseState : byte { Playing, Paused }
    public HoldButton goButton;
    public UIClickForwarder pauseButton;

    public class Init {
      readonly PlayUI binding;
      readonly PausePanelBinding pausePanel;
      /// <summary>
      /// Starts at Playing; within this class, setPaused is its only writer.
      /// </summary>
      public readonly IRxRef<PauseState> pauseState = RxRef.a(PauseState.Playing);

      public Init(PlayUI binding, BaseCar car, UnityOptionGraphicStyle graphicStyleOpt, PausePanelBinding pausePanel, IRxVal<bool> actionsEnabled) {
        this.binding = binding;
        this.pausePanel = pausePanel;
        // The pause panel starts hidden, whatever its state in the scene.
        pausePanel.gameObject.SetActive(false);
        binding.pauseButton.onClick.subscribe(_ => setPaused(true));
      }

      void setPaused(bool paused) {
        // The panel shows while paused, and observers of pauseState receive the matching value.
        pausePanel.gameObject.SetActive(paused);
        pauseState.value = paused ? PauseState.Paused : PauseState.Playing;
      }

      /// <summary>
      /// Builds a fresh input on each read: holding the go button drives forward, and the tilt is
      /// the x part of the device acceleration.
      /// </summary>
      public PlayScreen.CarInput carInput =>
        new(binding.goButton.held ? BaseCar.DriveMode.AccelerateForward : BaseCar.DriveMode.Nothing, Input.acceleration.x);

      /// <summary>
      /// Hides the whole play UI.
      /// </summary>
      public void completedLevel(float playTime) => binding.gameObject.SetActive(false);
      /// <summary>
      /// Back toggles pause: back while playing pauses, and back while paused resumes. Returning
      /// true tells ScreenController the press was handled, so back never leaves this screen.
      /// </summary>
      public bool handleBack() { setPaused(pauseState.value == PauseState.Playing); return true; }
    }
  }

  public class StandardPlayUI : PlayUI {
    public Image goButtonImage;

    public sealed record StandardPlayUIConstructorParams(
      WorldBinding world, IRxVal<bool> moveGUIUp, Option<IRxVal<uint>> healthOpt, BaseCar car, UnityOptionGraphicStyle graphicStyleOpt,
      PausePanelBinding pausePanel, IRxVal<bool> goEnabled, IRxVal<bool> tiltEnabled, IRxVal<bool> actionsEnabled
    );

    public new class Init : PlayUI.Init {
      /// <summary>
      /// The go button's visibility follows goEnabled.
      /// </summary>
      public Init(StandardPlayUI b, P p) : base(b, p.car, p.graphicStyleOpt, p.pausePanel, p.actionsEnabled) =>
        p.goEnabled.subscribe(on => b.goButton.gameObject.SetActive(on));
    }
  }

  public class AdvancedPlayUI : PlayUI {
    public new class Init : PlayUI.Init {
      public Init(
        AdvancedPlayUI b, PlayScreen.Init.LevelInit level, AdvancedCar car, Option<string> achievements,
        UnityOptionGraphicStyle style, PausePanelBinding pausePanel, IRxVal<bool> go, IRxVal<bool> tilt, IRxVal<bool> actions
      ) : base(b, car, style, pausePanel, actions) {}
    }
  }

  public class RCPlayUI : StandardPlayUI {
    public new class Init : StandardPlayUI.Init {
      public IObservable<FinishPlace> onRCFinished { get; }
      // Plain race: no rival cars here, so the player finishes first.
      public Init(RCPlayUI b, P p, IRxVal<PlayScreen.PlayState> state) : base(b, p) =>
        onRCFinished = state.filter(s => s == PlayScreen.PlayState.FINISHED).map(_ => new FinishPlace(1));
    }
  }

  public class TransformersPlayUI : StandardPlayUI { public new class Init : StandardPlayUI.Init { public Init(TransformersPlayUI b, P p, Camera camera) : base(b, p) {} } }
  public class TankPlayUI : StandardPlayUI { public new class Init : StandardPlayUI.Init { public Init(TankPlayUI b, P p) : base(b, p) {} } }
  public class TankCannonTiltPlayUI : TankPlayUI { public new class Init : TankPlayUI.Init { public Init(TankCannonTiltPlayUI b, P p) : base(b, p) {} } }
  public class TankPlayUIWithAmmo : TankPlayUI { public new class Init : TankPlayUI.Init { public Init(TankPlayUIWithAmmo b, P p, IRxRef<uint> ammo) : base(b, p) {} } }
  public class FirefighterPlayUI : StandardPlayUI { public new class Init : StandardPlayUI.Init { public Init(FirefighterPlayUI b, P p) : base(b, p) {} } }
  public class TrainsPlayUI : StandardPlayUI { public new class Init : StandardPlayUI.Init { public Init(TrainsPlayUI b, P p, LevelId levelId) : base(b, p) {} } }
  public class SkateboardPlayUI : StandardPlayUI { public new class Init : StandardPlayUI.Init { public Init(SkateboardPlayUI b, P p, BaseCarWithWheels car, IRxRef<uint> ammo) : base(b, p) {} } }
}
