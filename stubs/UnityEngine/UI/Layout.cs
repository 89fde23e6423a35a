// Stand-in for Unity's uGUI layout (LayoutGroup, GridLayoutGroup): a group rebuilds its layout
// after the frame's updates when it was enabled, its active children changed or its size changed, calling the virtuals in
// Unity's order (CalculateLayoutInputHorizontal, SetLayoutHorizontal, CalculateLayoutInputVertical, SetLayoutVertical).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        protected DrivenRectTransformTracker m_Tracker;
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private readonly List<RectTransform> m_LastChildren = new List<RectTransform>();
        private Vector2 m_LastSize;
        private bool m_Dirty;

        protected RectTransform rectTransform { get { return transform as RectTransform; } }
        protected List<RectTransform> rectChildren { get { return m_RectChildren; } }

        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            m_RectChildren.AddRange(ActiveChildren());
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected void SetDirty() { m_Dirty = true; }

        /// <summary>
        /// Keeps each active RectTransform child, unlike Unity, which also leaves out children
        /// whose layout-ignoring component is set to ignore layout.
        /// </summary>
        private List<RectTransform> ActiveChildren()
        {
            List<RectTransform> children = new List<RectTransform>();
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeInHierarchy)
                    children.Add(child);
            }
            return children;
        }

        private void LateUpdate()
        {
            List<RectTransform> children = ActiveChildren();
            Vector2 size = rectTransform.rect.size;
            if (!m_Dirty && size == m_LastSize && children.Count == m_LastChildren.Count && !children.Exists(c => !m_LastChildren.Contains(c)))
                return;
            m_Dirty = false;
            m_LastSize = size;
            m_LastChildren.Clear();
            m_LastChildren.AddRange(children);
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }

        public override void CalculateLayoutInputVertical() { }

        public override void SetLayoutHorizontal() { SetCells(0); }

        public override void SetLayoutVertical() { SetCells(1); }

        /// <summary>
        /// Lays out cells from the top-left with no padding, spacing, start corner, alignment or
        /// constraint, unlike Unity's grid. With all of these at zero both agree, so a width of 250
        /// and cells of 100 give two columns.
        /// </summary>
        private void SetCells(int axis)
        {
            int columns = Mathf.Max(1, Mathf.FloorToInt(rectTransform.rect.width / m_CellSize.x + 0.001f));
            for (int i = 0; i < rectChildren.Count; i++)
            {
                RectTransform child = rectChildren[i];
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                Vector2 sizeDelta = child.sizeDelta;
                Vector2 position = child.anchoredPosition;
                if (axis == 0)
                {
                    sizeDelta.x = m_CellSize.x;
                    position.x = (i % columns) * m_CellSize.x + m_CellSize.x * child.pivot.x;
                }
                else
                {
                    sizeDelta.y = m_CellSize.y;
                    position.y = -(i / columns) * m_CellSize.y - m_CellSize.y * (1f - child.pivot.y);
                }
                child.sizeDelta = sizeDelta;
                child.anchoredPosition = position;
            }
        }
    }
}
