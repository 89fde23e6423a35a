/*
 * Drives a page indicator strip with next and previous buttons. The buttons only raise
 * nextPageClicked or previousPageClicked, so subscribers own the current page. Indicators are
 * cloned from a prefab under the group and tracked in a list. SetPageCount resizes that list, and
 * SetPageNumber paints the current page white and the rest gray. The whole slider hides itself
 * when there is at most one page.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UI
{
    public class UIPagingSlider : MonoBehaviour
    {
        [SerializeField]
        private Button nextButton;

        [SerializeField]
        private Button previousButton;

        [SerializeField]
        private Graphic pageIndicatorPrefab;

        [SerializeField]
        private RectTransform pageIndicatorGroup;

        /// <summary>
        /// Index i holds the indicator for page i + 1, in creation order under pageIndicatorGroup.
        /// </summary>
        private List<Graphic> pageIndicatorList = new List<Graphic>();

        public event System.Action nextPageClicked;

        public event System.Action previousPageClicked;

        void Awake()
        {
            nextButton.onClick.AddListener(OnNextButtonClicked);
            previousButton.onClick.AddListener(OnPreviousButtonClicked);
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        public void AddPageCount(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Passing false keeps the prefab's local layout relative to the group instead of
                // its world position.
                var indicator = Instantiate<Graphic>(pageIndicatorPrefab, pageIndicatorGroup, false);
                // New indicators start unselected, so call SetPageNumber afterwards to highlight
                // one.
                SetIndicatorStatus(indicator, false);

                pageIndicatorList.Add(indicator);
            }
        }

        public void SetPageCount(int count)
        {
            if (count > pageIndicatorList.Count)
            {
                // Grows by the difference; for example, 3 existing indicators and count 5 add 2.
                AddPageCount(count - pageIndicatorList.Count);
            }
            else if (count >= 0 && pageIndicatorList.Count > count)
            {
                // Removal always happens at index count, so the trailing indicators go one at a
                // time: 5 indicators with count 2 remove index 2 three times. A negative count
                // leaves the list unchanged.
                while (pageIndicatorList.Count > count)
                {
                    Destroy(pageIndicatorList[count].gameObject);
                    pageIndicatorList.RemoveAt(count);
                }
            }

            // Runs for every count, so 0, 1 or a negative value hide the slider.
            gameObject.SetActive(count > 1);
        }

        /// <summary>
        /// Unlike SetPageCount, clearing leaves the slider's active state as it is.
        /// </summary>
        public void ClearPageCount()
        {
            for (int i = 0; i < pageIndicatorList.Count; i++)
            {
                Destroy(pageIndicatorList[i].gameObject);
            }

            pageIndicatorList.Clear();
        }

        public void SetPageNumber(int number)
        {
            for (int i = 0; i < pageIndicatorList.Count; i++)
            {
                // The number is 1-based, so 0 or a value past the count leaves every indicator
                // gray.
                if (number == i + 1)
                    SetIndicatorStatus(pageIndicatorList[i], true);
                else
                    SetIndicatorStatus(pageIndicatorList[i], false);
            }
        }

        private void SetIndicatorStatus(Graphic targetGraphic, bool setActive)
        {
            targetGraphic.color = setActive ? Color.white : Color.gray;
        }

        private void OnNextButtonClicked()
        {
            nextPageClicked?.Invoke();
        }

        private void OnPreviousButtonClicked()
        {
            previousPageClicked?.Invoke();
        }

    }

}
