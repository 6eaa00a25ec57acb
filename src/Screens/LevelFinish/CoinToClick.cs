/*
 * Drives one clickable coin's visuals: a spray plays while it waits, and explode pulses the coin
 * body and then fires an explosion burst.
 */
using Assets.Code.Components;
using DG.Tweening;
using JetBrains.Annotations;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Tween;
using UnityEngine;

namespace Assets.Code.Screens.LevelFinish {
    public class CoinToClick : MonoBehaviour {
        [NotNull]public Transform forMovingLocally;
        [SerializeField,NotNull] Transform forPulse;
        [SerializeField,NotNull] private ParticleSystem explosion;
        [SerializeField,NotNull] private ParticleSystem spray;

        /// <summary>
        /// Splits the duration into three equal parts: for 300 ms, the object grows to 1.3x in 0.1
        /// s, holds for 0.1 s, then shrinks to zero in 0.1 s.
        /// </summary>
        static void pulse(Transform objectTransform, Duration duration){
            var smaller = duration.seconds/3f;
            var grow = objectTransform.DOScale(Vector3.one*1.3f, smaller)
                    .SetEase(Ease.OutQuad);
            var shrink = objectTransform.DOScale(Vector3.zero, smaller)
                    .SetEase(Ease.OutQuad);
            DOTween.Sequence()
                    .Append(grow)
                    .AppendInterval(smaller)
                    .Append(shrink)
                    .Play();
        }

        public void explode(){
            var duration = 300.millis();
            pulse(forPulse, duration);
            // The 0.4 s delay lets the 0.3 s pulse finish, so the explosion replaces the vanished
            // coin body.
            ASync.WithDelay(0.4f, () => {
                spray.Stop();
                explosion.Play();
            }, this);
        }

        public void reset(){
            transform.localScale = Vector3.one;
            forPulse.localScale = Vector3.one;
            spray.Stop();
            explosion.Stop();
        }

        public void waitToBeClicked(){spray.Play();}
    }
}
