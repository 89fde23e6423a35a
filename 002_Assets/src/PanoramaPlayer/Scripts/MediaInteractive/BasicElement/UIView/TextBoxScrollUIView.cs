/*
 * A scrollable text box with a title and multi-line content, built on BaseBoxUIView. SetText puts
 * the first content line into a template Text that is already in the layout. It clones that
 * template under contentParent for each further line and tracks the clones in contentTextList.
 * ClearContent and ResetValue destroy the clones, and the color setters update the template and
 * all clones together.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    public class TextBoxScrollUIView : BaseBoxUIView
    {
        [Header("TextBoxUIView")]
        [SerializeField]
        protected Image textBackground = null;
        [SerializeField]
        Text titleText = null;
        [SerializeField]
        RectTransform contentParent = null;
        [SerializeField]
        Text contentTextInitInstance = null;
		[SerializeField]
		ScrollRect boxScrollRect = null;

		/// <summary>
		/// Holds only the cloned Texts; the template instance is never in this list.
		/// </summary>
		List<Text> contentTextList = new List<Text>();

        #region life cycle methods
        public override void ResetValue()
        {
            base.ResetValue();

			// Scrolls back to the top so a reused box does not open mid-scroll.
			ResetScrollbar(); 

			foreach(var t in contentTextList)
			{
				if (t != null && t.gameObject != null)
				{
					Destroy (t.gameObject);
				}
			}
			contentTextList.Clear ();
			// The template itself is not destroyed, only emptied, because it is the source for
			// later clones.
			contentTextInitInstance.text = string.Empty;

            //title text
            titleText.text = string.Empty;
            titleText.gameObject.SetActive(true);

		}
        #endregion

        #region colors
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
            contentTextInitInstance.color = newColor;
			foreach (var tt in contentTextList) 
			{
				if (tt != null) 
				{
					tt.color = newColor;
				}
			}
        }
        #endregion

        #region content sizing
		/// <summary>
		/// Destroys the clones but leaves the template's text as it is; SetText overwrites that
		/// text right after.
		/// </summary>
		public void ClearContent()
		{
			foreach(var t in contentTextList)
			{
				if (t != null && t.gameObject != null)
				{
					Destroy (t.gameObject);
				}
			}
			contentTextList.Clear ();
		}
		public void SetText(string newTitleStr, string newContentStr)
		{
            ClearContent();
            titleText.text = newTitleStr;
            // The content is trimmed so that leading and trailing newlines do not produce empty
            // lines. For example, "A\nB\nC" puts "A" in the template and creates two clones, "B"
            // and "C". An empty string gives one empty line in the template and no clones.
            newContentStr = newContentStr.Trim();

            string[] lines = newContentStr.Split('\n');
            bool usedInstance = false;
            foreach (var line in lines)
            {
                if (usedInstance == false)
                {
                    contentTextInitInstance.text = line;
                    usedInstance = true;
                }
                else
                {
                    // Clones take the template's current color and style, so SetContentTextColor
                    // must also walk the list to recolor clones made earlier.
                    Text newText = Instantiate(contentTextInitInstance, contentParent);
                    newText.text = line;

                    contentTextList.Add(newText);
                }
            }
        }

		public void ResetScrollbar()
		{
			// In ScrollRect, 1 is the top of the vertical range.
			boxScrollRect.verticalNormalizedPosition = 1.0f;
		}
		#endregion
	}
}
