// Stand-in for Unity's uGUI controls (Selectable, Button, Toggle, Dropdown, ScrollRect): they take the
// pointer events that ExecuteEvents or the project's wrappers send and raise their UnityEvents as Unity does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only the down and up handlers are declared, so event dispatch never reaches OnPointerEnter
    /// or OnPointerExit, unlike Unity's Selectable.
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private bool m_Interactable = true;
        /// <summary>
        /// Stored but never tinted or swapped, unlike Unity, whose transitions change it as the
        /// control's state changes.
        /// </summary>
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }

        public virtual bool IsInteractable() { return m_Interactable && CanvasGroup.Allows(transform, true); }

        /// <summary>
        /// Empty, unlike Unity, which selects an interactable control on a left press and shows it
        /// as pressed.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        public virtual void OnPointerUp(PointerEventData eventData) { }

        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
                m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable())
                isOn = !isOn;
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] private GameObject m_Dropdown;

        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } }

        public void Show()
        {
            if (!isActiveAndEnabled || !IsInteractable() || m_Dropdown != null)
                return;
            m_Dropdown = CreateDropdownList(m_Template != null ? m_Template.gameObject : null);
        }

        /// <summary>
        /// Destroys the list at once, unlike Unity, which fades it out first and also removes its
        /// click blocker.
        /// </summary>
        public void Hide()
        {
            if (m_Dropdown == null)
                return;
            DestroyDropdownList(m_Dropdown);
            m_Dropdown = null;
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            GameObject list = template != null ? Instantiate(template, transform, false) : new GameObject("Dropdown List");
            list.name = "Dropdown List";
            list.transform.SetParent(transform, false);
            list.SetActive(true);
            return list;
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private float m_ScrollSensitivity = 1f;

        private RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        public float verticalNormalizedPosition
        {
            get
            {
                Rect view, bounds;
                GetBounds(out view, out bounds);
                if (bounds.height <= view.height)
                    return view.y > bounds.y ? 1f : 0f;
                return (view.y - bounds.y) / (bounds.height - view.height);
            }
            set
            {
                Rect view, bounds;
                GetBounds(out view, out bounds);
                float offset = view.y - value * (bounds.height - view.height) - bounds.y;
                m_Content.anchoredPosition += new Vector2(0f, offset);
            }
        }

        /// <summary>
        /// Does nothing because no velocity is kept, while Unity's version zeroes the inertial
        /// velocity.
        /// </summary>
        public void StopMovement() { }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!isActiveAndEnabled || m_Content == null)
                return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    delta.y = delta.x;
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                    delta.x = delta.y;
                delta.y = 0;
            }
            m_Content.anchoredPosition += delta * m_ScrollSensitivity;
            // Always clamps, as Unity does only in its Clamped movement type; Unity's default
            // Elastic type lets content overshoot and spring back.
            m_Content.anchoredPosition += ClampOffset();
        }

        private Vector2 ClampOffset()
        {
            Rect view, bounds;
            GetBounds(out view, out bounds);
            Vector2 offset = Vector2.zero;
            if (m_Horizontal && bounds.x > view.x)
                offset.x = view.x - bounds.x;
            else if (m_Horizontal && bounds.x + bounds.width < view.x + view.width)
                offset.x = view.x + view.width - bounds.x - bounds.width;
            if (m_Vertical && bounds.y + bounds.height < view.y + view.height)
                offset.y = view.y + view.height - bounds.y - bounds.height;
            else if (m_Vertical && bounds.y > view.y)
                offset.y = view.y - bounds.y;
            return offset;
        }

        private void GetBounds(out Rect view, out Rect bounds)
        {
            RectTransform viewRt = viewRect;
            view = viewRt.rect;
            Rect c = m_Content.rect;
            Vector3 min = viewRt.InverseTransformPoint(m_Content.TransformPoint(new Vector3(c.x, c.y)));
            Vector3 max = viewRt.InverseTransformPoint(m_Content.TransformPoint(new Vector3(c.x + c.width, c.y + c.height)));
            bounds = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
            if (bounds.width < view.width)
                bounds = new Rect(bounds.x - (view.width - bounds.width) * m_Content.pivot.x, bounds.y, view.width, bounds.height);
            if (bounds.height < view.height)
                bounds = new Rect(bounds.x, bounds.y - (view.height - bounds.height) * m_Content.pivot.y, bounds.width, view.height);
        }
    }
}
