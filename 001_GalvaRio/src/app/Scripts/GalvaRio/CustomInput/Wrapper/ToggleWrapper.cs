/*
 * Lets a scripted Click flip a Toggle by inverting isOn in the confirm step, with the base class's
 * enabled and interactable check.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleWrapper : SelectableWrapper
    {
        private Toggle toggle { get { return (Toggle)selectable; } }

        protected override void PerformConfirm()
        {
            base.PerformConfirm();
            toggle.isOn = !toggle.isOn;
        }
    }
}
