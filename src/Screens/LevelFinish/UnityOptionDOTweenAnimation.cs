/*
 * Concrete serializable subclass letting Unity store an optional DOTweenAnimation field.
 */
using System;
using DG.Tweening;
using com.beltelor.TLPLib.unity_serialization;

namespace Assets.Code.Screens.LevelFinish {
	[Serializable]
	public class UnityOptionDoTweenAnimation : UnityOption<DOTweenAnimation> { }
}
