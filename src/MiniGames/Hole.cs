/*
 * A slot in a shape-sorting mini game. It caches its transform on Awake and relays match and
 * mismatch notifications to event lists assigned in the inspector.
 */
using Assets.modules.code_events.Events;
using AdvancedInspector;
using com.beltelor.TLPGame.Extensions;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.validations;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.MiniGames {
  public class Hole : MonoBehaviour, IMB_Awake {
    #pragma warning disable 169, 649, 168
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeMatchedIntoSlot = CodeEvent.empty;
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeMismatchedIntoSlot = CodeEvent.empty;
    #pragma warning restore 169, 649, 168

    /// <summary>
    /// Hides Component.transform with the value cached in Awake. It is null until Awake runs, so
    /// HoleAndShape.isNear must not be called before then.
    /// </summary>
    public new Transform transform { get; private set; }

    public void Awake() {
      transform = base.transform;
    }
    
    public void onShapeMatchedIntoSlot() => _onShapeMatchedIntoSlot.invoke();
    public void onShapeMismatchedIntoSlot() => _onShapeMismatchedIntoSlot.invoke();
  }
}
