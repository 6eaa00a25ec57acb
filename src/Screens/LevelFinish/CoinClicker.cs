/*
 * Spawns clickable coins on a UI layer, scattered around spawn points and each looping along a
 * shared closed path, and counts how many are collected. spawnCoinsToClick resets the counter and
 * clears the previous batch before building the new one. Click subscriptions go into a shared
 * tracker and coins into coinObjects, so cleanUpUnclickedCoins can remove them together.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Components;
using Assets.Code.Utils;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using JetBrains.Annotations;
using Rackspace.Collections.Immutable;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Extensions;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using com.beltelor.TLPLib.validations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Code.Screens.LevelFinish {
    public class CoinClicker : MonoBehaviour {
        [NotNull,SerializeField] CoinToClick coinToClickPrefab;
        [SerializeField, NotNull] Transform coinLayer;
        [NonEmpty,SerializeField] List<Vector3> spawnPoints;
        [NotNull,SerializeField] DOTweenPath path;
        /// <summary>
        /// Next has an exclusive upper bound, so range+1 makes each offset any integer from -range
        /// to range, for example -100 to 100.
        /// </summary>
        [SerializeField] private int range = 100;
        [FormerlySerializedAs("next"), SerializeField] private UIClickForwarder _next;
        [SerializeField] Audio coinCollectSound;
        public UIClickForwarder next => _next;
        readonly com.beltelor.TLPLib.dispose.DisposableTracker tracker 
            = new com.beltelor.TLPLib.dispose.DisposableTracker();
        readonly List<CoinToClick> coinObjects = new List<CoinToClick>();
        readonly RxRef<int> _coinsClicked = new RxRef<int>(0);
        public IRxVal<int> coinsClicked => _coinsClicked;

        readonly System.Random randomNumberGenerator = new System.Random();

        public void spawnCoinsToClick(int count){
            _coinsClicked.value = 0;
            cleanUpUnclickedCoins();
            var vectors = path.wps.ToArray();
            for (int i = 0; i < count; i++){
                // Spawn points are reused in turn: with 3 points and 5 coins, the coins use points
                // 0, 1, 2, 0, 1.
                var pos = spawnPoints[i%spawnPoints.Count];
                var coin = Instantiate(coinToClickPrefab);
                coin.transform.SetParent(coinLayer);
                coin.reset();
                coin.waitToBeClicked();
                coin.transform.localPosition = new Vector3(
                        pos.x + randomNumberGenerator.Next(-range, range+1), 
                        pos.y + randomNumberGenerator.Next(-range, range+1),
                        0);
                // Only the first click on a coin counts. The counter rises inside OnComplete,
                // about 1.1 s after the click (a 1 s delay plus a 0.1 s shrink), just before the
                // coin is destroyed.
                var disp = coin.gameObject.uiClick().subscribeForOneEvent(_ => {
                    coin.explode();
                    AudioPlayer.play(coinCollectSound);
                    ASync.WithDelay(1, () => {
                        coin.transform.DOScale(Vector3.zero, 0.1f).Play().OnComplete(() => {
                            _coinsClicked.value += 1;
                            coin.transform.localScale = Vector3.one;
                            // Keeps a later cleanup from touching a coin that is already destroyed
                            // here.
                            coinObjects.Remove(coin);
                            Destroy(coin.gameObject);
                        });
                    }, coin);
                });
                tracker.track(disp);
                // A random starting waypoint spreads the coins along the path.
                addPath(vectors, randomNumberGenerator.Next(vectors.Length), coin);
                coinObjects.Add(coin);
            }
        }

        /// <summary>
        /// Loops the coin's forMovingLocally transform forever along the closed path in local
        /// space, one lap every 5 s at constant speed.
        /// </summary>
        static void addPath(Vector3[] pathVectors, int pushVectorBy, CoinToClick coin){
            var pathToMove = shiftVector(pathVectors, pushVectorBy);
            coin.forMovingLocally.localPosition = pathVectors[0];
            var tween = 
                    coin.forMovingLocally.DOLocalPath(pathToMove, 5, PathType.CatmullRom, resolution: 20).SetLoops(-1)
                    .SetUpdate(UpdateType.Normal)
                    .SetEase(Ease.Linear);
            tween.plugOptions.isClosedPath = true;
            tween.plugOptions.orientType = OrientType.None;
            tween.Play();
        }

        /// <summary>
        /// Rotates left by `by`: [a, b, c, d] with by = 1 gives [b, c, d, a].
        /// </summary>
        static Vector3[] shiftVector(Vector3[] pathToTranslate, int by){
            Vector3[] vector3s = new Vector3[pathToTranslate.Length];
            for (int i = 0; i < pathToTranslate.Length; i++){
                vector3s[i] = pathToTranslate[(i + by) % pathToTranslate.Length];
            }
            return vector3s;
        }
        
        /// <summary>
        /// Destroys only the coins still in coinObjects, since collected coins have already removed
        /// themselves.
        /// </summary>
        public void cleanUpUnclickedCoins(){
            tracker.Dispose();
            foreach (CoinToClick coin in coinObjects){
                Destroy(coin.gameObject);
            }
            coinObjects.Clear();
        }
    }
}
