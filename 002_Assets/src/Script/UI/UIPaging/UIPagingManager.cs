/*
 * Shows one page at a time from an ordered list. The outgoing page slides to the left or right
 * anchor while fading out, and the incoming page slides to the parent's position while fading in.
 * Added pages get 1-based numbers and wait hidden at the right anchor, and the first one is shown
 * once the object is active. Slider clicks drive next and previous, and the manager reports the
 * page count and current number back to the slider. Page numbers left in the animating set mark
 * moves that never finished, and OnEnable snaps those pages to their end state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.UI {
    public class UIPagingManager : MonoBehaviour {

        [SerializeField]
        RectTransform parent;
        [SerializeField]
        RectTransform sourceLeft;
        [SerializeField]
        RectTransform sourceRight;
        [Range(0.05f, 0.3f)]
        [SerializeField]
        float smoothTime = 0.15f;

        [Space(10)]
        [SerializeField]
        UIPagingSlider slider;

        List<UIPageItem> pageItemList = new List<UIPageItem>();

        UIPageItem currentPage;

        HashSet<int> animatingPageNumbers = new HashSet<int>();

        void Awake() {
            SetupSlider();
        }

        void SetupSlider() {
            if (slider != null) {
                // Removing the handlers before adding them keeps them from being attached twice
                // when this runs again for the same slider, as with Awake followed by SetSlider.
                slider.nextPageClicked -= MoveToNextPage;
                slider.previousPageClicked -= MoveToPreviousPage;
                slider.nextPageClicked += MoveToNextPage;
                slider.previousPageClicked += MoveToPreviousPage;
            }
        }

        public void SetSlider(UIPagingSlider newSlider) {
            slider = newSlider;
            SetupSlider();
        }

        void OnEnable() {
            if (currentPage == null)
                SetInitialPage();
            else
                ResetPage();
        }

        public void AddPage(UIPageItem newItem) {
            pageItemList.Add(newItem);
            newItem.SetParent(parent);
            // Numbers start at 1, so the first page gets 1 and pageItemList[n - 1] finds a page
            // from its number.
            newItem.pageNumber = pageItemList.Count;
            newItem.SetPosition(sourceRight.localPosition);
            newItem.SetAlpha(0);
            newItem.gameObject.SetActive(false);
            if (slider != null) {
                slider.SetPageCount(pageItemList.Count);
            }

            // This only shows a page when none is current yet. Later pages wait off-screen at the
            // right anchor.
            SetInitialPage();
        }

        void SetInitialPage() {
            // While the object is inactive, coroutines can't be started, so the first page is
            // shown from OnEnable instead.
            if (currentPage == null && gameObject.activeInHierarchy) {
                MoveToNextPage();
            }
        }

        void ResetPage() {
            if (currentPage == null)
                return;
            if (animatingPageNumbers.Count <= 0)
                return;

            // The current page is snapped in. Every other unfinished page goes to the side its
            // number puts it on: with page 3 current, page 2 goes left and page 4 goes right.
            MovePage_Immediate(currentPage, parent, true);
            foreach (int n in animatingPageNumbers) {
                if (n != currentPage.pageNumber) {//avoid resetting if some pages are exiting this time.
                    MovePage_Immediate(pageItemList[n - 1], n < currentPage.pageNumber ? sourceLeft : sourceRight, false);
                }
            }

            animatingPageNumbers.Clear();
        }

        public void ClearPages() {
            for (int i = 0; i < pageItemList.Count; i++) {
                Destroy(pageItemList[i].gameObject);
            }
            pageItemList.Clear();
            // Clearing currentPage lets the next AddPage show its page at once as the new first
            // page.
            currentPage = null;
            animatingPageNumbers.Clear();
        }

        public void MoveToNextPage() {
            // With no current page, prev stays -1, so prev + 1 selects index 0, the first page.
            int prev = -1;
            if (pageItemList.Count <= 0) {
                return;
            }
            if (currentPage != null) {
                prev = pageItemList.IndexOf(currentPage);
                // On the last page there is nothing further to show.
                if (prev >= pageItemList.Count - 1)
                    return;
                currentPage.SetMovingCoroutine(currentPage.StartCoroutine(MovePage_Coroutine(currentPage, sourceLeft, false)));
            }
            UIPageItem next = pageItemList[prev + 1];
            next.gameObject.SetActive(true);
            next.SetMovingCoroutine(next.StartCoroutine(MovePage_Coroutine(next, parent, true)));
            currentPage = next;
            if (slider != null) {
                slider.SetPageNumber(currentPage.pageNumber);
            }
        }

        public void MoveToPreviousPage() {
            if (currentPage == null || pageItemList.Count <= 0) {
                return;
            }

            int current = pageItemList.IndexOf(currentPage);
            // On the first page there is nothing earlier to show.
            if (current <= 0)
                return;
            currentPage.SetMovingCoroutine(currentPage.StartCoroutine(MovePage_Coroutine(currentPage, sourceRight, false)));

            UIPageItem prev = pageItemList[current - 1];
            prev.gameObject.SetActive(true);
            prev.SetMovingCoroutine(prev.StartCoroutine(MovePage_Coroutine(prev, parent, true)));
            currentPage = prev;
            if (slider != null) {
                slider.SetPageNumber(currentPage.pageNumber);
            }
        }

        IEnumerator MovePage_Coroutine(UIPageItem movingPage, RectTransform targetTransform, bool isMovingIn) {
            animatingPageNumbers.Add(movingPage.pageNumber);

            Vector3 refVelocity = Vector3.zero;
            float targetAlpha = isMovingIn ? 1 : 0;
            float refAlphaVelocity = 0;
            // The loop stops within 5 units of the target without checking alpha. The snap
            // afterwards sets the exact position and alpha and hides pages that moved out.
            // refVelocity and refAlphaVelocity live across frames because SmoothDamp needs them.
            while (Vector3.Distance(movingPage.GetPosition(), targetTransform.localPosition) > 5) {
                movingPage.SetPosition(Vector3.SmoothDamp(movingPage.GetPosition(), targetTransform.localPosition, ref refVelocity, smoothTime));
                movingPage.SetAlpha(Mathf.SmoothDamp(movingPage.GetAlpha(), targetAlpha, ref refAlphaVelocity, smoothTime));
                yield return null;
            }

            MovePage_Immediate(movingPage, targetTransform, isMovingIn);

            animatingPageNumbers.Remove(movingPage.pageNumber);
        }

        void MovePage_Immediate(UIPageItem movingPage, RectTransform targetTransform, bool isMovingIn) {
            float targetAlpha = isMovingIn ? 1 : 0;
            movingPage.SetPosition(targetTransform.localPosition);
            movingPage.SetAlpha(targetAlpha);
            // Outgoing pages are deactivated and stay hidden until MoveToNextPage or
            // MoveToPreviousPage reactivates them.
            if (!isMovingIn) {
                movingPage.gameObject.SetActive(false);
            }
        }

    }
}
