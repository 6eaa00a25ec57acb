/*
 * Creates message dialogs by cloning one prefab under a fixed parent transform and showing it at
 * once; the caller gets the shown dialog back.
 */
using Assets.Code.Screens.Dialog;
using com.beltelor.TLPLib.Extensions;
using UnityEngine;

namespace Assets.Code.Screens.Factories {
  public class DialogFactory {
    readonly ModalDialog prefab;
    readonly Transform parent;
    public DialogFactory(ModalDialog prefab, Transform parent) { this.prefab = prefab; this.parent = parent; }

    public ModalDialog createShortInfo(string message, string button, ModalDialog.ButtonColor color) {
      var dialog = prefab.clone(parent);
      dialog.show(message, button, color);
      return dialog;
    }
  }
}
