/*
 * Holds a car's reactive unlock flag, which starts at its free value; unlockTemporary sets it
 * true, so observers see the change.
 */
using com.beltelor.TLPLib.Reactive;

namespace Assets.Code.Models {
  public class CarModel {
    readonly IRxRef<bool> _isUnlocked;
    public CarModel(bool free) => _isUnlocked = RxRef.a(free);
    public IRxVal<bool> isUnlocked => _isUnlocked;
    public void unlockTemporary() => _isUnlocked.value = true;
  }
}
