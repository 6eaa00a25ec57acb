/*
 * Wraps a world's scene binding and tracks its unlock state: a world counts as unlocked if its
 * binding is free or after unlockTemporary, which is kept only in this object's field.
 */
using Assets.Code.Screens.Bindings;

namespace Assets.Code.GameType.GameIAPs {
  public class WorldModel {
    public readonly WorldBinding binding;
    bool unlockedTemporary;
    public WorldModel(WorldBinding binding) => this.binding = binding;
    public string name => binding.name;
    public bool isUnlocked => binding.free || unlockedTemporary;
    public void unlockTemporary() => unlockedTemporary = true;
  }
}
