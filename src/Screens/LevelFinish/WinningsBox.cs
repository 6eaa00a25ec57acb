/*
 * Plain holder of scene references for the winnings box, linking the pile texts, the car button,
 * the box-opening effects, the coin clicker and the free coins popup.
 */
using DG.Tweening;
using JetBrains.Annotations;
using com.beltelor.TLPLib.Functional;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Code.Screens.LevelFinish {
	public class WinningsBox : MonoBehaviour {

		[NotNull]
		[FormerlySerializedAs("rigthPileText")]
		public Text rightPileText;
		[NotNull]
		public Text leftPileText;
		[NotNull]
		public CarButtonWon carButton;
		[NotNull]
		public GameObject boxClosed;
		[NotNull]
		public DOTweenAnimation boxPopAnimation;
		[NotNull]
		public ParticleSystem openingFlash;
		[NotNull]
		public ParticleSystem openingFlashBang;
		[NotNull]
		public ParticleSystem glitter;
		[NotNull]
		public CoinClicker coinsToClick;
		[NotNull]
		public FreeCoinsPopup freeCoinsPopup;
		public int coinsToSpawn;

		/// <summary>
		/// Defaults to an empty array rather than null, so iterating it works even when nothing is
		/// assigned.
		/// </summary>
		[NotNull]
		public DOTweenAnimation[] enabledBoxAnimations = F.emptyArray<DOTweenAnimation>();
	}
}
