/*
 * Wraps a finishing place, as an unsigned number, in an immutable struct.
 */
namespace Assets.Code.Models {
  public struct FinishPlace {
    public readonly uint place;
    public FinishPlace(uint place) => this.place = place;
  }
}
