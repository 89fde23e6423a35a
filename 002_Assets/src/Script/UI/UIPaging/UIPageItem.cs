/*
 * Wraps one page's RectTransform and CanvasGroup so a pager can place, reparent and fade it.
 * Whether the page takes input follows its alpha. It also keeps the one coroutine currently moving
 * the page, so that starting a new move stops the old one.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UI {
    public class UIPageItem : MonoBehaviour {

        public int pageNumber;

        [SerializeField]
        RectTransform rectTransform;
        [SerializeField]
        CanvasGroup canvasGroup;

        Coroutine movingCoroutine;

        public void SetPosition(Vector3 newPos) {
            rectTransform.localPosition = newPos;
        }

        public Vector3 GetPosition() {
            return rectTransform.localPosition;
        }

        public void SetParent(Transform parentT) {
            rectTransform.SetParent(parentT, false);
        }

        public void SetAlpha(float targetAlpha) {
            canvasGroup.alpha = targetAlpha;
            // Below 0.1 the page no longer takes input, so a page fading out can't be clicked. For
            // example, 0.05 turns interaction off and 0.1 turns it back on.
            if (targetAlpha < 0.1) {
                if (canvasGroup.interactable) {
                    canvasGroup.interactable = false;
                }
            } else {
                if (!canvasGroup.interactable) {
                    canvasGroup.interactable = true;
                }
            }
        }

        public float GetAlpha() {
            return canvasGroup.alpha;
        }

        public void SetMovingCoroutine(Coroutine newCoroutine) {
            // Stopping the old coroutine first keeps two SmoothDamp loops from pulling the same
            // page toward different targets.
            if (movingCoroutine != null)
                StopCoroutine(movingCoroutine);
            movingCoroutine = newCoroutine;
        }
    }
}
