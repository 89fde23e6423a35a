/*
 * Drives a Unity UI Selectable from code instead of real pointer input. Click runs PerformConfirm
 * only when the component is enabled and interactable. Enter, Exit, Down and Up pass synthetic
 * pointer events, so the Selectable shows its hover and pressed states. Subclasses put the actual
 * confirm action in PerformConfirm.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GalvaRio.CustomInput.Wrapper
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableWrapper : MonoBehaviour
    {
        protected Selectable m_Selectable;

        /// <summary>
        /// Looked up lazily and then cached; RequireComponent ensures GetComponent finds one.
        /// </summary>
        protected Selectable selectable
        {
            get
            {
                if (m_Selectable == null)
                    m_Selectable = GetComponent<Selectable>();

                return m_Selectable;
            }
        }

        protected virtual void Awake()
        {
        }

        public void Click()
        {
            if (selectable.enabled && selectable.IsInteractable())
            {
                PerformConfirm();
            }
        }

        /// <summary>
        /// Confirm the button. Fire something or change something.
        /// </summary>
        protected virtual void PerformConfirm()
        {
        }

        public virtual void Enter()
        {
            selectable.OnPointerEnter(null);
        }

        public virtual void Exit()
        {
            selectable.OnPointerExit(null);
        }

        public virtual void Down()
        {
            // Selectable ignores presses from other buttons, so the button must be Left for the
            // pressed state to show.
            var po = new PointerEventData(EventSystem.current);
            po.button = PointerEventData.InputButton.Left;
            selectable.OnPointerDown(po);
        }

        public virtual void Up()
        {
            var po = new PointerEventData(EventSystem.current);
            po.button = PointerEventData.InputButton.Left;
            selectable.OnPointerUp(po);
        }
    }
}
