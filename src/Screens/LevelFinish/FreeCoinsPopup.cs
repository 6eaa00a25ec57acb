/*
 * Popup that offers free coins for watching an ad. It hides itself when closed and exposes the
 * watch-ad button for other code to handle.
 */
using JetBrains.Annotations;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Components.Interfaces;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens.LevelFinish {
    public class FreeCoinsPopup : MonoBehaviour, IMB_Start {
        [NotNull, SerializeField] private UIClickForwarder _close;
        
        [NotNull, SerializeField] private UIClickForwarder _watchAd;

        public UIClickForwarder watchAd => _watchAd;
        public UIClickForwarder closeButton => _close;

        public void Start() => _close.onClick.subscribe(_ => gameObject.SetActive(false));
    }
}
