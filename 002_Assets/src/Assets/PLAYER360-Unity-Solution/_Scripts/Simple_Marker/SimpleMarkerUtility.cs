/*
 * Builds a text marker data model with the markerText type name, a square size, a lon/lat position
 * and a distance. The text is stored under "showText", the key MarkerText reads.
 */
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public static class SimpleMarkerUtility
    {
        public static MediaInteractionDataModel CreateWatermarkTextDataModel(Vector2 lonLat, float distance, int size, string text)
        {
            MediaInteractionDataModel mi = new MediaInteractionDataModel(SimpleMarkerType.markerText.ToString());
            mi.SetPhysicData(lonLat, new Vector3(size, size, 0f), distance);
            mi.miAdditionalData.Add("showText", text);
            return mi;
        }
    }
}
