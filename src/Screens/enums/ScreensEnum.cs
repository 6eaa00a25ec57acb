/*
 * Lists the screen types; their names also form analytics screen names.
 */
namespace Assets.Code.Screens.enums {
  public enum ScreensEnum { Play, MiniGameColoringBook, MiniGameColoring, CarUnlock, WorldSelect, WorldUnlock, CarSelect, NoAds, ParentalGate }
}
