// Stand-in for Unity's UnityEngine.EventSystems: the event system, pointer event data, the handler interfaces,
// ExecuteEvents (handlers found on a GameObject's enabled components) and, in UnityEngine.UI as in Unity, a GraphicRaycaster that hits a Canvas's Graphics
// (an overlay canvas in screen pixels, other canvases through Camera.main).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Hit-tests only Graphics: RaycastAll asks each enabled GraphicRaycaster and sorts the hits,
    /// and ExecuteEvents calls the handlers on a target's enabled components.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        static EventSystem() { Engine.onReset += s_EventSystems.Clear; }

        public static EventSystem current { get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; } }

        [SerializeField] private int m_DragThreshold = 10;

        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }

        protected override void OnEnable() { base.OnEnable(); s_EventSystems.Add(this); }

        protected override void OnDisable() { s_EventSystems.Remove(this); base.OnDisable(); }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (UI.GraphicRaycaster raycaster in UI.GraphicRaycaster.s_Raycasters.ToArray())
            {
                if (raycaster != null && raycaster.isActiveAndEnabled)
                    raycaster.Raycast(eventData, raycastResults);
            }
            // Only GraphicRaycasters are asked, and hits are ordered by sortingOrder, depth and
            // distance. Unity's RaycastAll asks every registered raycaster and also weighs camera
            // depth and sorting layer first.
            raycastResults.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder)
                : a.depth != b.depth ? b.depth.CompareTo(a.depth) : a.distance.CompareTo(b.distance));
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is dropped here; Unity's BaseEventData keeps it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public float distance;
        public int depth;
        public int sortingOrder;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
                return false;
            bool handled = false;
            foreach (T handler in target.GetComponents<T>())
            {
                Behaviour behaviour = handler as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                // An exception from a handler goes on to the caller here, whereas Unity catches it
                // and logs it.
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        internal static readonly List<GraphicRaycaster> s_Raycasters = new List<GraphicRaycaster>();

        static GraphicRaycaster() { Engine.onReset += s_Raycasters.Clear; }

        protected override void OnEnable() { base.OnEnable(); s_Raycasters.Add(this); }

        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }

        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null)
                return;
            Ray ray = new Ray(new Vector3(eventData.position.x, eventData.position.y, -10000f), Vector3.forward);
            if (canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                // Camera.main serves every non-overlay canvas here; Unity's GraphicRaycaster takes
                // the canvas's worldCamera when one is set.
                Camera cam = Camera.main;
                if (cam == null)
                    return;
                ray = cam.ScreenPointToRay(eventData.position);
            }
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic graphic = graphics[i];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled || !CanvasGroup.Allows(graphic.transform, false))
                    continue;
                RectTransform rt = graphic.rectTransform;
                float facing = Vector3.Dot(rt.forward, ray.direction);
                if (Mathf.Abs(facing) < 1e-6f)
                    continue;
                float distance = Vector3.Dot(rt.forward, rt.position - ray.origin) / facing;
                Vector3 local = rt.InverseTransformPoint(ray.origin + ray.direction * distance);
                Rect r = rt.rect;
                if (distance >= 0f && local.x >= r.x && local.x < r.x + r.width && local.y >= r.y && local.y < r.y + r.height)
                    resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, distance = distance, depth = i, sortingOrder = canvas.sortingOrder });
            }
        }
    }
}
