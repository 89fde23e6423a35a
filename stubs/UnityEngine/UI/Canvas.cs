// Stand-in for Unity's Canvas and CanvasGroup: nothing is drawn; the render mode serves the GraphicRaycaster,
// the group flags gate raycasts (blocksRaycasts) and Selectable.IsInteractable (interactable).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        WorldSpace = 2
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }

        /// <summary>
        /// Walks to the root and reads only one group per transform, unlike Unity, which checks
        /// every group on a transform and stops at a group with ignoreParentGroups set.
        /// </summary>
        internal static bool Allows(Transform t, bool interaction)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !(interaction ? group.interactable : group.blocksRaycasts))
                    return false;
            }
            return true;
        }
    }
}
