/*
 * The world-map entry button for mini games, exposing its click forwarder and an inner transform
 * to other code.
 */
using com.beltelor.TLPLib.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Code.MiniGames {
  public class MiniGamesWorldButton : MonoBehaviour {
    #pragma warning disable 169, 649
    [NotNull, SerializeField] UIClickForwarder _clickForwarder;
    [NotNull, SerializeField] Transform _innerElement;
    #pragma warning restore 169, 649

    public UIClickForwarder clickForwarder => _clickForwarder;
    public Transform innerElement => _innerElement;
  }
}
