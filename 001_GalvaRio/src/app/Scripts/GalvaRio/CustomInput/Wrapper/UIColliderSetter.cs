/*
 * Fits the BoxCollider on this object to its RectTransform, so physics raycasts and triggers match
 * the UI rect. Awake caches both components. Start makes the collider a trigger and fits it once,
 * and each later rect size change fits it again. The context menu can also run the fit by hand in
 * the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GalvaRio.CustomInput.Wrapper
{
    /// <summary>
    /// 讓 UI 元件的 Collider 順利計算
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(BoxCollider))]
    public class UIColliderSetter : UIBehaviour
    {
        private BoxCollider boxCollider;
        private RectTransform rectTransform;
        protected override void Awake()
        {
            boxCollider = GetComponent<BoxCollider>();
            rectTransform = GetComponent<RectTransform>();
        }

        protected override void Start()
        {
            base.Start();
            boxCollider.isTrigger = true;
            AdjustBoxCollider();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            AdjustBoxCollider();
        }

        [ContextMenu("Apply Collider Size Now")]
        private void AdjustBoxCollider()
        {
            // The context menu can run this in edit mode, where Awake has not cached the
            // components, so both are fetched on demand.
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            if (boxCollider == null)
            {
                boxCollider = GetComponent<BoxCollider>();
            }

            Vector2 size = rectTransform.rect.size;
            // A rect has no depth, so depth is fixed at 1; for example, a 200x50 rect gives a
            // 200x50x1 box.
            Vector3 colliderSize = new Vector3(size.x, size.y, 1);

            if (!boxCollider.size.Equals(colliderSize))
            {
                boxCollider.size = colliderSize;
            }

            // The center is reassigned on every call, even when the check above skipped the size.
            // Each axis pairs pivot 0..1 with an offset from +half to -half of that side.
            boxCollider.center = new Vector3(
                MethodExtend.Mapping(rectTransform.pivot.x, 0, 1, size.x / 2, -size.x / 2),
                MethodExtend.Mapping(rectTransform.pivot.y, 0, 1, size.y / 2, -size.y / 2),
                0);
        }
    }
}
