/*
 * Shows a one-button message dialog: show fills the texts, stores the color and activates the
 * dialog, and a click on the button destroys the dialog object.
 */
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Dialog {
  public class ModalDialog : MonoBehaviour {
    public enum ButtonColor { ORANGE }

    [SerializeField] Text _message, _buttonText;
    [SerializeField] UIClickForwarder _button;
    public ButtonColor buttonColor { get; private set; }

    public void show(string message, string button, ButtonColor color) {
      _message.text = message;
      _buttonText.text = button;
      buttonColor = color;
      _button.onClick.subscribe(_ => Destroy(gameObject));
      gameObject.SetActive(true);
    }
  }
}
