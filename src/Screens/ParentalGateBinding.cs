/*
 * Runs the parental gate screen. Each frame, the component counts how long the first mouse button
 * or touch stays down, and calls its pass action once the hold time is reached. The screen's Init
 * wires that action to go back through the screen controller and then run the callback given to
 * show; the close button only goes back.
 */
using System;
using Assets.Code.Screens.enums;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  // Plain parental gate: a finger held on the screen for the set time passes it; the close button leaves it.
  public class ParentalGateBinding : ScreenBehaviour {
    [SerializeField] float _holdSeconds = 3;
    [SerializeField] UIClickForwarder _close;
    float held;
    Action passed;

    void Update() {
      // Unscaled time keeps the count running when time scale is zero. Releasing resets it, so
      // with 3 seconds set, a 2.9 s hold followed by a release starts over.
      held = Input.GetMouseButton(0) ? held + Time.unscaledDeltaTime : 0;
      if (held >= _holdSeconds) { held = 0; passed(); }
    }

    public class Init : DefaultScreen {
      readonly ParentalGateBinding backing;
      Action onPass;
      string reason;
      public override GameObject gameObject => backing.gameObject;
      public override string nameSuffix => reason;
      /// <summary>
      /// Not recorded, so going back from a later screen skips the gate.
      /// </summary>
      public override bool recordInHistory => false;

      public Init(ParentalGateBinding backing, ScreenController sc) : base(ScreensEnum.ParentalGate) {
        this.backing = backing;
        backing._close.onClick.subscribe(_ => sc.userClickedBack());
        // Going back first makes the earlier screen active, and only then does the callback run.
        backing.passed = () => { sc.userClickedBack(); onPass(); };
      }

      public Init show(Action onPass, string reason) {
        this.onPass = onPass;
        this.reason = reason;
        return this;
      }
    }
  }
}
