/*
 * Turns a confirm on the wrapped selectable into a click: after the base confirm step, the
 * Button's onClick listeners are invoked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper {
  [RequireComponent(typeof(Button))]
  public class ButtonWrapper : SelectableWrapper {

    private Button button { get { return selectable as Button; } }

    protected override void PerformConfirm() {
      base.PerformConfirm();
      button.onClick.Invoke();
    }


  }
}
