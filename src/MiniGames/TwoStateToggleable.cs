/*
 * An object with two visual states, A and B. It reports pointer clicks as a stream and plays
 * DOTween animations to move between the states. A click does not change the state by itself: a
 * listener calls playForward or rollBack, which mark the state Animating until the tween completes
 * and then set B or A.
 */
using DG.Tweening;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.validations;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Code.MiniGames {
  [RequireComponent(typeof(Collider))]
  public sealed class TwoStateToggleable : MonoBehaviour, IPointerClickHandler {
    #pragma warning disable 169, 649
    [NotNull, SerializeField] DOTweenAnimation _transitionForward;
    [NotNull, SerializeField] DOTweenAnimation _transitionBackwards;
    #pragma warning restore 169, 649

    public enum State: byte { A, B, Animating }

    public State state { get; private set; } = State.A;
    private readonly Subject<Unit> _click = new Subject<Unit>();
    public IObservable<Unit> click => _click;
    
    public Tween current { get; private set; }

    public void OnPointerClick(PointerEventData eventData) =>
      _click.push(F.unit);

    /// <summary>
    /// Rewinding lets the same tween replay from its start each time. OnComplete replaces the
    /// tween's earlier callback, so only the newest target state is applied.
    /// </summary>
    private Tween playAnimation(Tween anim, State targetedState) {
      state = State.Animating;
      anim.Rewind();
      anim.Play();
      return anim.OnComplete(() => state = targetedState);
    }

    private Tween play(Tween transition, State targetedState) {
      var tween = playAnimation(transition, targetedState);
      // Keeps the last started transition so that callers can inspect it or wait on it.
      current = tween;
      return tween;
    }

    public Tween rollBack() => play(_transitionBackwards.tween, State.A);

    public Tween playForward() => play(_transitionForward.tween, State.B);
  }
}
