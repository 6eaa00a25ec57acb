/*
 * A draggable piece in a shape-sorting mini game that caches its transform on Awake. Each stage of
 * a drag has its own event list assigned in the inspector: start, match, mismatch, ending away
 * from a slot, and returning to the start position. Because of this, effects can differ per shape
 * without code changes.
 */
using Assets.modules.code_events.Events;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Functional;
using DG.Tweening;
using AdvancedInspector;
using com.beltelor.TLPGame.Extensions;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.MiniGames {
  public class Shape : MonoBehaviour, IMB_Awake {
    #pragma warning disable 169, 649
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeDragStarted = CodeEvent.empty;
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeMatchedIntoSlot = CodeEvent.empty;
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeMismatchedIntoSlot = CodeEvent.empty;
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeDragEndedNotOnASlot = CodeEvent.empty;
    [NotNull, SerializeField, CreateDerived] CodeEvent[] _onShapeReturnedToStartPosition = CodeEvent.empty;
    #pragma warning restore 169, 649

    /// <summary>
    /// Hides Component.transform with the value cached in Awake, and it is null if read earlier.
    /// </summary>
    public new Transform transform { get; private set; }

    public void Awake() {
      transform = base.transform;
    }

    /// <summary>
    /// These only invoke their event lists. They do not move the shape or test holes, so whatever
    /// drives the drag decides when each one fires.
    /// </summary>
    public void onShapeDragStarted() => _onShapeDragStarted.invoke();
    public void onShapeMatchedIntoSlot() => _onShapeMatchedIntoSlot.invoke();
    public void onShapeMismatchedIntoSlot() => _onShapeMismatchedIntoSlot.invoke();
    public void onShapeDragEndedNotOnASlot() => _onShapeDragEndedNotOnASlot.invoke();
    public void onShapeReturnedToStartPosition() => _onShapeReturnedToStartPosition.invoke();
  }
}
