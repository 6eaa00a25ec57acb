/*
 * Defines the base for screens. A DefaultScreen has a type, an optional name suffix, flags that
 * the screen controller reads, and enter and leave steps that show or hide its game object.
 * ForwardedScreen reuses another screen's object and flags under the same type.
 */
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using Assets.Code.Screens.enums;
using UnityEngine;

namespace Assets.Code.Screens {
  public abstract class ScreenBehaviour : MonoBehaviour {}

  public interface IUsableScreen {}
  public interface IEphemeralScreen {}
  public interface IScreenAssociatedScene { RuntimeSceneRef sceneRef { get; } }

  public class ScreenAssociatedScene : IScreenAssociatedScene {
    public RuntimeSceneRef sceneRef { get; }
    public ScreenAssociatedScene(RuntimeSceneRef sceneRef) => this.sceneRef = sceneRef;
  }

  public abstract class DefaultScreen {
    public readonly ScreensEnum screenType;
    readonly Subject<Unit> _onBecomeActive = new Subject<Unit>();
    public IObservable<Unit> onBecomeActiveObs => _onBecomeActive;

    protected DefaultScreen(ScreensEnum screenType, string nameSuffix = null) {
      this.screenType = screenType;
      this.nameSuffix = nameSuffix;
    }

    public abstract GameObject gameObject { get; }
    public virtual string nameSuffix { get; }
    /// <summary>
    /// Defaults to none; screens with their own scene override it.
    /// </summary>
    public virtual Option<IScreenAssociatedScene> associatedScene => F.none<IScreenAssociatedScene>();
    public virtual bool useBackground => true;
    public virtual bool recordInHistory => true;
    public virtual bool backButtonEnabled => true;
    public virtual bool handleBack() => false;
    /// <summary>
    /// For WorldSelect with no suffix this gives "WorldSelect"; with the suffix "buy" it gives
    /// "WorldSelect-buy".
    /// </summary>
    public string analyticsScreenName() => nameSuffix == null ? screenType.ToString() : $"{screenType}-{nameSuffix}";

    public virtual void onEnter() {
      gameObject.SetActive(true);
      // Subscribers to onBecomeActiveObs are notified after the object is shown.
      _onBecomeActive.push(F.unit);
    }
    public virtual void onLeave() => gameObject.SetActive(false);
  }

  public abstract class ForwardedScreen<A> : DefaultScreen where A : DefaultScreen {
    protected readonly A backing;
    /// <summary>
    /// Other members, such as handleBack and nameSuffix, keep this class's defaults.
    /// </summary>
    protected ForwardedScreen(A backing) : base(backing.screenType) => this.backing = backing;
    public override GameObject gameObject => backing.gameObject;
    public override bool useBackground => backing.useBackground;
    public override bool recordInHistory => backing.recordInHistory;
    public override bool backButtonEnabled => backing.backButtonEnabled;
  }
}
