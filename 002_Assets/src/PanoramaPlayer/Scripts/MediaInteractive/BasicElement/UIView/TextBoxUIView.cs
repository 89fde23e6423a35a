/*
 * Shows a text box with a title, body text and coloured background on top of the shared box
 * behaviour of BaseBoxUIView. Callers set the text and colours through the setters. ResetValue
 * clears both strings and shows the title again, so a reused box starts with an empty, visible
 * title.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    public class TextBoxUIView : BaseBoxUIView
    {
        [Header("TextBoxUIView")]
        [SerializeField]
        protected Image textBackground = null;
        [SerializeField]
        Text titleText = null;
        [SerializeField]
        Text contentText = null;

        #region life cycle methods
        /// <summary>
        /// Runs the base reset first, then empties both labels. It also shows the title object
        /// again, undoing any earlier SetEnableTitle(false).
        /// </summary>
        public override void ResetValue()
        {
            base.ResetValue();

            //text
            titleText.text = string.Empty;
            contentText.text = string.Empty;

            //title text
            titleText.gameObject.SetActive(true);
        }
        #endregion

        #region colors
        /// <summary>
        /// Hides or shows the whole title object rather than clearing its text; ResetValue turns it
        /// back on.
        /// </summary>
        public void SetEnableTitle(bool enableTitle)
        {
            titleText.gameObject.SetActive(enableTitle);
        }

        public void SetBackgroundColor(Color newColor)
        {
            textBackground.color = newColor;
        }

        public void SetTitleTextColor(Color newColor)
        {
            titleText.color = newColor;
        }

        public void SetContentTextColor(Color newColor)
        {
            contentText.color = newColor;
        }
        #endregion

        #region content sizing
        /// <summary>
        /// Replaces both strings in one call, so passing an empty string leaves that label blank.
        /// </summary>
        public void SetText(string newTitleStr, string newContentStr)
        {
            titleText.text = newTitleStr;
            contentText.text = newContentStr;
        }
        #endregion
    }
}
