namespace Assets.Code.Screens.Events {
  public abstract class ScreenEvent {}

  public class ScreenEventChangeToScreen : ScreenEvent {
    public readonly DefaultScreen screen;
    public ScreenEventChangeToScreen(DefaultScreen screen) => this.screen = screen;
  }
}
