/*
 * Text marker: the text comes from the "showText" entry of the additional data, and the font size
 * is initialSize.x truncated to an int.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public class MarkerText : MIElementBase
    {
        [SerializeField] private Text markerText = null;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            markerText.text = additionalData["showText"].ToString();
            markerText.fontSize = (int)initialSize.x;
        }
    }
}
