/*
 * Image marker that reads the image id, label text and label mode from the element's additional
 * data. It sets up the marker view at once, then loads the image from the main URL for that id and
 * waits until the load ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public class MarkerImage : MIElementBase
    {
        // same order as InteractiveTriggerUIView.LabelShowType
        public enum LabelShowType
        {
            show,
            notShow,
            onHover
        }

        [SerializeField] private InteractiveTriggerUIView markerView = null;

        private int showImage;
        private string showText;
        private LabelShowType showTextCondition;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            // Convert accepts any numeric type boxed from the parsed data; a missing key throws.
            showImage = Convert.ToInt32(additionalData["showImage"]);
            showText = additionalData["showText"] as string;
            showTextCondition = AppUtility.ParseStringToEnum(additionalData["showText_Condition"].ToString(), LabelShowType.notShow);
        }

        protected override void Load_Step_Immediate()
        {
            markerView.ResetValue();
            markerView.SetLabelText(showText);
            markerView.SetLabelShow((InteractiveTriggerUIView.LabelShowType)showTextCondition);
            // The icon is square, and its side is computed from initialSize.x only.
            int calSize = MIManager.CalculateSize((int)initialSize.x);
            markerView.SetIconSizeValue(new Vector2(calSize, calSize));
        }

        protected override IEnumerator Load_Step_Async()
        {
            string imageUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(showImage);
            // With no URL the async step ends at once and no image is requested.
            if (string.IsNullOrEmpty(imageUrl))
            {
                yield break;
            }
            bool imageLoaded = false;
            // Success and error both set the flag, so a failed load also ends the wait; the error
            // text is dropped.
            markerView.StreamImageFromUrl(imageUrl, () => imageLoaded = true, errorStr => imageLoaded = true, MIManager.instance);
            while (!imageLoaded)
            {
                yield return null;
            }
        }
    }
}
