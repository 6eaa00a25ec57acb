/*
 * Keeps the active screen and a back history. Moving on stores the current screen if it records
 * history, and going back pops the latest stored screen. Every switch calls onLeave on the old
 * screen before onEnter on the new one.
 */
using System.Collections.Generic;
using Assets.Code.Screens.Events;
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code.Screens {
  public class ScreenController {
    readonly RxRef<DefaultScreen> _active = new RxRef<DefaultScreen>(null);
    readonly List<DefaultScreen> history = new List<DefaultScreen>();
    public IRxVal<DefaultScreen> active => _active;

    public ScreenController(IObservable<ScreenEvent> events) =>
      events.subscribe(e => { if (e is ScreenEventChangeToScreen c) goToNextScreen(c.screen); });

    public void goToNextScreen(DefaultScreen screen) {
      var current = _active.value;
      if (current != null && current.recordInHistory) history.Add(current);
      change(screen);
    }

    public void backTo(DefaultScreen screen) {
      var idx = history.LastIndexOf(screen);
      // With history [A, B, C], backTo(B) leaves [A] and activates B; a screen that is not in the
      // history leaves it unchanged.
      if (idx >= 0) history.RemoveRange(idx, history.Count - idx);
      change(screen);
    }

    public void userClickedBack() {
      var current = _active.value;
      // handleBack runs first, so a screen that handles back keeps the press even when history
      // exists.
      if (current == null || current.handleBack() || !current.backButtonEnabled || history.Count == 0) return;
      var previous = history[history.Count - 1];
      history.RemoveAt(history.Count - 1);
      change(previous);
    }

    void change(DefaultScreen screen) {
      _active.value?.onLeave();
      _active.value = screen;
      screen.onEnter();
    }
  }
}
