/*
 * Runs a revive-or-close popup as a one-shot question. showPopup opens it and returns a future;
 * the revive button completes that future with true, and the close button or back completes it
 * with false.
 */
using com.beltelor.TLPGame.AdNetworks;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Popups {
  public class RevivePopupBinding : MonoBehaviour {
    public UIClickForwarder revive, close;

    public class Init {
      readonly RevivePopupBinding binding;
      Option<Promise<bool>> shown;

      public Init(RevivePopupBinding binding, Future<TLPAds> ads) {
        this.binding = binding;
        binding.revive.onClick.subscribe(_ => answer(true));
        binding.close.onClick.subscribe(_ => answer(false));
      }

      public void setActive(bool active) => binding.gameObject.SetActive(active);

      public Option<Future<bool>> showPopup() {
        // Only one question runs at a time: while one is open, a second call gets none.
        if (shown.isSome) return default;
        shown = new Promise<bool>().some();
        setActive(true);
        return shown.get.future.some();
      }

      void answer(bool revived) {
        // The field is cleared before hiding and completing, so a completion handler that calls
        // showPopup again opens a fresh popup, and the earlier hide step no longer affects it.
        foreach (var p in shown) {
          shown = default;
          setActive(false);
          p.complete(revived);
        }
      }

      /// <summary>
      /// Returns true only when a popup was open, after answering it with false.
      /// </summary>
      public bool handleBack() { var wasShown = shown.isSome; answer(false); return wasShown; }
    }
  }
}
