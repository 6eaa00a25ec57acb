/*
 * Wires the menu screens: ScreensBinding holds the scene bindings, and its Init builds one screen
 * object for each of them, giving each unlock screen its ScreensEnum type. Picking a world stores
 * it as the selected world, then goes to car select when that world is unlocked, or to the world
 * unlock screen otherwise. SubscriptionsBinding exposes its buttons and server indicator for setup
 * elsewhere.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Assets.Code.GameType.GameIAPs;
using Assets.Code.Screens.enums;
using Assets.Code.Screens.Unlock;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  public class ScreensBinding : MonoBehaviour {
    [SerializeField] WorldSelectBinding _worldSelect;
    [SerializeField] UnlockScreenBinding _worldUnlock, _carUnlock, _noAds;
    [SerializeField] CarSelectBinding _carSelect;
    [SerializeField] ParentalGateBinding _parentalGate;

    public class Init {
      public readonly WorldSelectBinding.Init worldSelect;
      public readonly UnlockScreenBinding.Init worldUnlock, carUnlock, noAds;
      /// <summary>
      /// Held in a reactive value; the world-select callback reads its current value at click time.
      /// </summary>
      public readonly IRxVal<CarSelectBinding.Init> carSelect;
      public readonly ParentalGateBinding.Init parentalGate;
      /// <summary>
      /// Both lists build a new array on each read; only the second includes the no-ads screen.
      /// </summary>
      public IEnumerable<UnlockScreenBinding.Init> unlockScreens => new[] { worldUnlock, carUnlock };
      public IEnumerable<UnlockScreenBinding.Init> buyWholeGameScreens => new[] { worldUnlock, carUnlock, noAds };

      public Init(ScreensBinding b, ScreenController sc, ImmutableArray<WorldModel> worlds, IRxRef<WorldModel> selectedWorld) {
        worldUnlock = new(b._worldUnlock, ScreensEnum.WorldUnlock);
        carUnlock = new(b._carUnlock, ScreensEnum.CarUnlock);
        noAds = new(b._noAds, ScreensEnum.NoAds);
        carSelect = RxRef.a(new CarSelectBinding.Init(b._carSelect));
        parentalGate = new(b._parentalGate, sc);
        worldSelect = new(b._worldSelect, worlds, world => {
          // Set before navigating, so the next screen sees the chosen world.
          selectedWorld.value = world;
          sc.goToNextScreen(world.isUnlocked ? carSelect.value : worldUnlock);
        });
      }
    }
  }

  public class WorldSelectBinding : ScreenBehaviour {
    [SerializeField] UIClickForwarder[] _worlds;
    [SerializeField] UIClickForwarder _noAds;

    public class Init : DefaultScreen {
      readonly WorldSelectBinding backing;
      public override GameObject gameObject => backing.gameObject;

      public Init(WorldSelectBinding backing, ImmutableArray<WorldModel> worlds, Act<WorldModel> clicked) : base(ScreensEnum.WorldSelect) {
        this.backing = backing;
        // World i binds to button i, so _worlds must have at least as many entries as worlds, or
        // the indexing throws.
        for (var i = 0; i < worlds.Length; i++) {
          // Copied into a per-iteration local, so each click handler captures its own world rather
          // than the shared loop index.
          var world = worlds[i];
          backing._worlds[i].onClick.subscribe(_ => clicked(world));
        }
      }

      public void disableNoAds() => backing._noAds.gameObject.SetActive(false);
    }
  }

  public class CarSelectBinding : ScreenBehaviour {
    public class Init : DefaultScreen {
      readonly CarSelectBinding backing;
      public Init(CarSelectBinding backing) : base(ScreensEnum.CarSelect) => this.backing = backing;
      public override GameObject gameObject => backing.gameObject;
    }
  }

  public class SubscriptionsBinding : MonoBehaviour {
    [SerializeField] UIClickForwarder _subButton1, _subButton2, _subButton3, _authorize;
    [SerializeField] GameObject _contactingServer;
    public UIClickForwarder subButton1 => _subButton1;
    public UIClickForwarder subButton2 => _subButton2;
    public UIClickForwarder subButton3 => _subButton3;
    public GameObject contactingServer => _contactingServer;
    public IObservable<Unit> authorizeClicked => _authorize.onClick;
    /// <summary>
    /// Hides the authorize button.
    /// </summary>
    public void authorize() => _authorize.gameObject.SetActive(false);
  }
}
