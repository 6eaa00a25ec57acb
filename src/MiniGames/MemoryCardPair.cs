/*
 * A serializable pair of two MemoryCards, set either in the inspector or through the constructor.
 */
using System;
using com.beltelor.TLPLib.validations;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.MiniGames {
  [Serializable]
  public sealed class MemoryCardPair {
    #pragma warning disable 169, 649
    [SerializeField, NotNull] private MemoryCard _firstPart;
    [SerializeField, NotNull] private MemoryCard _secondPart;
    #pragma warning restore 169, 649

    public MemoryCard firstPart => _firstPart;
    public MemoryCard secondPart => _secondPart;

    /// <summary>
    /// Unity serialization needs this parameterless constructor. Both parts stay null until they
    /// are deserialized or assigned.
    /// </summary>
    public MemoryCardPair() {}
    public MemoryCardPair(MemoryCard firstPart, MemoryCard secondPart) {
      _firstPart = firstPart;
      _secondPart = secondPart;
    }
  }
}
