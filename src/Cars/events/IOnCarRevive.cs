/*
 * Declares a single no-argument callback that a class implements to react to a car revive.
 */
namespace Assets.Code.Cars.events {
  public interface IOnCarRevive { void onRevive(); }
}
