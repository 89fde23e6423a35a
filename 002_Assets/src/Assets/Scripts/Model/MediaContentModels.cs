/*
 * Defines serializable content settings for text, audio and video elements, with constructors that
 * fill in defaults which stay in place when a field is not otherwise set.
 */
namespace PanoramaVideoDemo.Model
{
    using System;
    using System.ComponentModel;
    using Newtonsoft.Json;
    using UnityEngine;

    [Serializable]
    public class TextContentModel
    {
        /// <summary>
        /// Text defaults to white on a transparent background; size and field width stay 0 until
        /// set.
        /// </summary>
        public TextContentModel()
        {
            textColor = Color.white;
            textBackgroundColor = AppConstant.COLOR_TRANSPARENT;
        }

        public string text { get; set; }
        public Color textColor { get; set; }
        public int textSize { get; set; }
        public Color textBackgroundColor { get; set; }
        public int textFieldWidth { get; set; }
    }

    [Serializable]
    public class AudioContentModel
    {
        public AudioContentModel()
        {
            // default values
            audioLoop = false;
            audioVolumePercent = 100;
            audioSpatialize = true;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so loop off, volume 100 and
        /// spatialization on are applied before the source id is stored.
        /// </summary>
        public AudioContentModel(int sourceId) : this()
        {
            audioSourceId = sourceId;
        }

        public int audioSourceId { get; set; }
        public bool audioLoop { get; set; }
        public int audioVolumePercent { get; set; }
        /// <summary>
        /// With Populate, a JSON object lacking audioSpatialize still gets true from the
        /// serializer, matching the constructor default.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool audioSpatialize { get; set; }
    }

    [Serializable]
    public class VideoContentModel
    {
        public VideoContentModel()
        {
            // default values
            videoLoop = false;
            videoVolumePercent = 100;
            audioSpatialize = true;
        }

        /// <summary>
        /// Chains like the audio model: defaults first, then the video source id.
        /// </summary>
        public VideoContentModel(int sourceId) : this()
        {
            videoSourceId = sourceId;
        }

        public int videoSourceId { get; set; }
        public bool videoLoop { get; set; }
        public int videoVolumePercent { get; set; }
        public bool audioSpatialize { get; set; }
    }
}
