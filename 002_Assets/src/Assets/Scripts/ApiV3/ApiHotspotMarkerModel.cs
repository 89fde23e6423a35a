/*
 * Holds the "marker" part of a hotspot from API JSON: its time window, position, icon, label and
 * trigger. Once Newtonsoft.Json has filled the properties, OnDeserialized converts the times to
 * milliseconds, rewrites the coordinates, turns escaped line breaks in the label into real ones,
 * and maps the trigger string onto HotspotTriggerType.
 */
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using Newtonsoft.Json;
using PanoramaVideoDemo.UI;
using GalvaRio;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiHotspotMarkerModel
    {
        /// <summary>
        /// Trigger names that map to instant. Matching is exact and case-sensitive, because
        /// List.Contains uses ordinal string equality.
        /// </summary>
        private List<string> instantTriggerStr = new List<string>(new string[] { "blick", "blink", "auto", "instance", "instant" });
        private List<string> gazeDelayTriggerStr = new List<string>(new string[] { "gaze", "gazeDelay" });

        public string label { get; set; }
        public string labelShow { get; set; }
        public string colorTheme { get; set; }

        public float startTime { get; set; }
        public float endTime { get; set; }

        [JsonIgnore]
        public int startTimeMS { get; set; }
        [JsonIgnore]
        public int endTimeMS { get; set; } 

        public float posLon { get; set; }
        public float posLat { get; set; }
        public float posDis { get; set; }

        public string icon { get; set; }
        public float iconSize { get; set; }

        public string trigger { get; set; } //blick, blink, auto, instance, instant, gaze, gazeDelay
        [JsonIgnore]
        public HotspotTriggerType triggerType { get; set; }

        public bool autoplay { get; set; }
        public bool hideCloseBtn { get; set; }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            startTimeMS = (int)(startTime * 1000f);
            endTimeMS = (int)(endTime * 1000f);

            TranslateCoordinate();

            // Replaces the literal characters backslash, r, backslash, n with a real CR LF. A null
            // label stays null.
            label = label?.Replace("\\r\\n", "\r\n");

            if (instantTriggerStr.Contains(trigger))
            {
                triggerType = HotspotTriggerType.instant;
            }
            else if (gazeDelayTriggerStr.Contains(trigger))
            {
                triggerType = HotspotTriggerType.gazeDelay;
            }
            else
            {
                // A null, empty or unlisted trigger, including a different letter case such as
                // "Gaze", is logged and then treated as gazeDelay.
                Debug.LogError("ApiV3.HotspotMarkerModel.trigger, trigger string unknown! trigger=" + trigger);
                triggerType = HotspotTriggerType.gazeDelay;
            }
        }

        /// <summary>
        /// Changes the fields in place, so it must run only once per deserialization; a second call
        /// would flip the longitude back.
        /// </summary>
        private void TranslateCoordinate()
        {
            posLon = -posLon;
            // Remaps latitude through the Mapping extension, with source range 0 to 180 and target
            // range 90 to -90.
            posLat = posLat.Mapping(0, 180, 90, -90);
        }
    }
}
