/*
 * Ad button that can only be used once a cooldown stored in player prefs has run out. Init wires a
 * WatchIncentivizedAdButton component. On each enable it refreshes a countdown label and switches
 * between the active and inactive visuals once a second. It also drops clicks made during the
 * cooldown and owns a paused shake sequence. CooldownPref keeps the cooldown end time
 * persistently.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Data;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.LevelFinish {
    public class WatchIncentivizedAdButton : MonoBehaviour, IMB_OnEnable {
        [UnityEngine.SerializeField, NotNull] private GameObject active;
        [NotNull, UnityEngine.SerializeField] private GameObject inactive;
        [NotNull, UnityEngine.SerializeField] private Text countDown;
        
        public class Init {
            private readonly WatchIncentivizedAdButton backing;
            private readonly Sequence shakeAnimation;
            private readonly CooldownPref cooldown;
            public readonly com.beltelor.TLPLib.Reactive.IObservable<Unit> uiClick;

            public Init(WatchIncentivizedAdButton backing, string prefKey, Duration cooldownDuration) {
                this.backing = backing;
                cooldown = new CooldownPref(prefKey, cooldownDuration);
                // The handler is attached here, so the refresh loop starts only on an OnEnable
                // that happens after Init is constructed. The callback returns whether the
                // component is still enabled.
                backing.onEnable += () => {
                    ASync.EveryXSeconds(1, backing, () => {
                        var spn = cooldown.timeToCooldownFinished;
                        // Shows only the minutes and seconds parts: 2 min 30 s remaining gives
                        // 02:30.
                        backing.countDown.text = $"{spn.Minutes:00}:{spn.Seconds:00}";
                        backing.setButtonActivated(cooldown.cooldownFinished);
                        return backing.enabled;
                    });
                };
                // Clicks made while the cooldown is still running never reach subscribers.
                uiClick = backing.gameObject.uiClick().filter(_ => adCooldownFinished);
                shakeAnimation = createShakeAnimation(0, -1, 5);
            }

            /// <summary>
            /// One cycle tilts to -amplitude degrees in 0.15 s, swings through four 0.05 s yoyo
            /// loops, settles to zero in 0.05 s, then waits 1 s. A loops value of -1 repeats it
            /// endlessly, and the sequence starts paused until changeShakeState(true).
            /// </summary>
            Sequence createShakeAnimation(float delay, int loops, int amplitude) {
                var transform = backing.transform;
                var shakeLeft = transform.DORotate(Vector3.forward* -amplitude, 0.15f).SetEase(Ease.InQuad);
                var shakeRight = transform.DORotate(Vector3.forward* amplitude, 0.05f).SetLoops(4, LoopType.Yoyo).SetEase(Ease.InOutQuad);
                var middlePoint = transform.DORotate(Vector3.zero, 0.05f).SetEase(Ease.OutQuad);

                return DOTween.Sequence().Append(shakeLeft).Append(shakeRight).Append(middlePoint).AppendInterval(1).SetLoops(loops).SetDelay(delay).Pause();
            }

            public bool adCooldownFinished => cooldown.cooldownFinished;

            public void setActive(bool active) => backing.gameObject.SetActive(active);
            public void resetCooldownTimer() => cooldown.resetCooldownTimer();

            public void animateIn(){
                backing.transform.localScale = Vector3.zero;
                backing.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce).Play();
            }
            public void animateOut(){
                backing.transform.localScale = Vector3.one;
                backing.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InOutQuad).Play();
            }

            /// <summary>
            /// Rewind returns the sequence to its start and pauses it.
            /// </summary>
            public void changeShakeState(bool enabled) {
                if (enabled) shakeAnimation.Play();
                else shakeAnimation.Rewind();
            }
        }

        public class CooldownPref {
            readonly PrefVal<DateTime> cooldownFinishedAt;
            readonly Duration cooldown;
            
            public CooldownPref(string prefName, Duration cooldown) {
                this.cooldown = cooldown;
                // With DateTime.MinValue as the default, an unset pref means the cooldown counts
                // as already finished.
                cooldownFinishedAt = PrefVal.player.dateTime(prefName, DateTime.MinValue);
            }
            public bool cooldownFinished => cooldownFinishedAt.value <= DateTime.Now;
            public TimeSpan timeToCooldownFinished => cooldownFinishedAt.value - DateTime.Now;
            /// <summary>
            /// A 10 minute cooldown reset at 12:00 local time ends at 12:10, so at 12:07:30
            /// timeToCooldownFinished is 2:30.
            /// </summary>
            public void resetCooldownTimer() => cooldownFinishedAt.value = DateTime.Now + cooldown;
        }

        public void OnEnable() => onEnable?.Invoke();

        event Action onEnable;

        private void setButtonActivated(bool isActivated) {
            active.SetActive(isActivated);
            inactive.SetActive(!isActivated);
        }
    }
}
