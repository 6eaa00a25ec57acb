/*
 * A card in a memory-matching mini game. It exposes its flip toggle and the transform that a car
 * is placed under, and it fires inspector-assigned event lists when told about a match or a
 * mismatch.
 */
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.validations;
using DG.Tweening;
using AdvancedInspector;
using Assets.modules.code_events.Events;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Assets.Code.MiniGames {
  public sealed class MemoryCard : MonoBehaviour {
    #pragma warning disable 169, 649, 168
    [NotNull, SerializeField] private TwoStateToggleable _toggleable;
    /// <summary>
    /// FormerlySerializedAs makes data saved under _carTransform load into this field.
    /// </summary>
    [NotNull, FormerlySerializedAs("_carTransform"), SerializeField] private Transform _spawnCarInto;
    [NotNull, SerializeField, CreateDerived, Help(HelpType.Info, "Emitted when this card is matched with other card of same type.")]
    private CodeEvent[] _onMatch = CodeEvent.empty;
    [NotNull, SerializeField, CreateDerived, Help(HelpType.Info, "Emitted when this card is mismatched with a card of other type.")]
    private CodeEvent[] _onMismatch = CodeEvent.empty;
    #pragma warning restore 169, 649, 168

    public TwoStateToggleable toggleable => _toggleable;
    public Transform spawnCarInto => _spawnCarInto;

    /// <summary>
    /// These only invoke the event lists and do not change the toggle's state.
    /// </summary>
    public void onMatch() => _onMatch.invoke();
    public void onMismatch() => _onMismatch.invoke();
  }
}
