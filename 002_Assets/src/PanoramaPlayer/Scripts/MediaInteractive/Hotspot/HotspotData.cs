/*
 * Holds the settings of one hotspot as they are read from JSON with Newtonsoft. Enum fields are
 * written as member names instead of numbers. The constructor creates the nested scene, audio and
 * video models, so code that reads them finds objects even when the JSON leaves those keys out.
 * The hotspot element classes read these values while they load and when content is opened or
 * closed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class HotspotData
    {
        public HotspotData()
        {
            audioContent = new AudioContentModel();
            videoContent = new VideoContentModel();
            sceneEntry = new TargetSceneEntryModel();
        }
        
        /// <summary>
        /// With StringEnumConverter the JSON carries the enum member's name, so renaming a member
        /// changes the text that is accepted.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public HotspotType type { get; set; }

        public string label { get; set; }
        
        [JsonConverter(typeof(StringEnumConverter))]
        public HotspotLabelShowType labelShow { get; set; }

        public int markerIconSourceId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public HotspotTriggerType markerTrigger { get; set; }

        public bool autoplay { get; set; }
        
        // ================================
        
        public TargetSceneEntryModel sceneEntry { get; set; }
        public string webUrl { get; set; }
        
        [JsonConverter(typeof(StringEnumConverter))]
        public HotspotColorTheme colorTheme { get; set; }
        
        public string textTitle { get; set; }
        public string textContent { get; set; }
        
        public AudioContentModel audioContent { get; set; }
        public VideoContentModel videoContent { get; set; }
        
        /// <summary>
        /// This private, write-only property is filled by Json.NET from the key "videoSourceId",
        /// because JsonProperty lets it reach non-public members. It wraps the bare id in a new
        /// VideoContentModel, but only while no videoContent with a positive id has been set.
        /// </summary>
        [JsonProperty("videoSourceId")]
        int videoSourceId_deprecate
        {
            set
            {
                if(videoContent == null || videoContent.videoSourceId <= 0)
                {
                    // this set to video content
                    videoContent = new VideoContentModel(value);
                }
            }
        }
        
        public int imgSourceId { get; set; }

        /// <summary>
        /// The hotspot elements pass this value through MIManager.CalculateSize to get the size of
        /// their content box.
        /// </summary>
        public int contentSize { get; set; }

        /// <summary>
        /// When true, opening this hotspot pauses the main video. Closing it resumes playback
        /// unless the hotspot taking over also has pauseVideo set.
        /// </summary>
        public bool pauseVideo { get; set; }
        /// <summary>
        /// When true, the content box's close button is hidden, so the content is closed by other
        /// means, such as hiding the hotspot.
        /// </summary>
        public bool hideCloseButton { get; set; }
    }
}
