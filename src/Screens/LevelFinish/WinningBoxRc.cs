/*
 * Holds the UI references and per-place trophy configuration for a winning box. Trophies stores
 * entries for first, second and third place. Each TrophyData pairs a trophy sprite and a
 * multiplier sprite with an integer multiplier.
 */
using System;
using Assets.Code.Models;
using DG.Tweening;
using JetBrains.Annotations;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.unity_serialization;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.LevelFinish {
    public class WinningBoxRc : MonoBehaviour {
        [FormerlySerializedAs("trophies"), SerializeField] Trophies _trophies;
        [NotNull] public DOTweenAnimation placeTextAnimation;
        [NotNull] public DOTweenAnimation trophyAnimation;
        [NotNull] public Text placeText;
        [NotNull] public Image placeTrophy;
        [NotNull] public Image background;

        public Trophies trophies => _trophies;

        /// <summary>
        /// Taken from the first-place entry, whatever place is being shown.
        /// </summary>
        public int denominator => trophies.first.multiplier;

        [Serializable]
        public struct Trophies {
            [FormerlySerializedAs("first"), SerializeField] private TrophyData _first;
            [FormerlySerializedAs("second"), SerializeField] private TrophyData _second;
            [FormerlySerializedAs("third"), SerializeField] private TrophyData _third;

            public TrophyData first => _first;
            public TrophyData second => _second;
            public TrophyData third => _third;

            /// <summary>
            /// Only places 1 to 3 map to a trophy. Any other place, such as 0 or 4, yields none, so
            /// callers must handle the empty Option.
            /// </summary>
            public Option<TrophyData> trophyByPlace(FinishPlace place) {
                switch (place.place) {
                    case 1:
                        return F.some(_first);
                    case 2:
                        return F.some(_second);
                    case 3:
                        return F.some(_third);
                    default:
                        return F.none<TrophyData>();
                }
            }
        }

        [Serializable]
        public struct TrophyData {
            /// <summary>
            /// The FormerlySerializedAs attributes let Unity load data that was serialized under
            /// the unprefixed field names.
            /// </summary>
            [FormerlySerializedAs("trophySprite"), SerializeField, NotNull] private Sprite _trophySprite;
            [FormerlySerializedAs("multiplierSprite"), SerializeField, NotNull] private Sprite _multiplierSprite;
            [FormerlySerializedAs("multiplier"), SerializeField] private int _multiplier;

            public Sprite trophySprite => _trophySprite;
            public Sprite multiplierSprite => _multiplierSprite;
            public int multiplier => _multiplier;
        }
    }
}
