using UnityEngine;
using UnityEngine.UI;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.UI
{
    /// <summary>
    /// Dialog on off animation.
    /// </summary>
    public class DialogOnOffAnim : SimpleSwitchAnimationBase
    {



        /// <summary>
        /// The canvas group.
        /// </summary>
        CanvasGroup canvasGroup;
        /// <summary>
        /// The rect transform.
        /// </summary>
        RectTransform rectTransform;

        // Use this for initialization
        protected override void Awake()
        {
            base.Awake();

            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
        }



        // Update is called once per frame
        protected override void UpdateValue(float value)
        {
            rectTransform.localScale = new Vector3(value, value, value);

            if (canvasGroup != null)
                canvasGroup.alpha = value;
        }

        /// <summary>
        /// All the code want to sync manually to on off status.
        /// </summary>
        /// <param name="status">If set to <c>true</c> status.</param>
        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);
            if (canvasGroup != null)
                canvasGroup.interactable = status;
        }
    }
}
