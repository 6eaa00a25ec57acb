/*
 * Defines screen events: a request to change to a given screen, and single shared instances for
 * restart and home clicks, which carry no data.
 */
namespace Assets.Code.Screens.Events {
  public abstract class ScreenEvent {}

  public class ScreenEventChangeToScreen : ScreenEvent {
    public readonly DefaultScreen screen;
    public ScreenEventChangeToScreen(DefaultScreen screen) => this.screen = screen;
  }

  public class ScreenEventRestartClicked : ScreenEvent { public static readonly ScreenEventRestartClicked instance = new(); }
  public class ScreenEventHomeClicked : ScreenEvent { public static readonly ScreenEventHomeClicked instance = new(); }
}
