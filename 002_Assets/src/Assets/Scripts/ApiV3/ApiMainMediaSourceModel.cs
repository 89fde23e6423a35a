/*
 * Holds the video URLs of one media item per quality, read from JSON keys such as "4k" and "HD".
 * Once deserialized, it gathers them into a dictionary keyed by quality type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiMainMediaSourceModel
    {
        [Newtonsoft.Json.JsonProperty("3k")]
        public string type3K { get; set; }

        [Newtonsoft.Json.JsonProperty("4k")]
        public string type4K { get; set; }

        [Newtonsoft.Json.JsonProperty("fullHD")]
        public string typeFullHD { get; set; }

        [Newtonsoft.Json.JsonProperty("HD")]
        public string typeHD { get; set; }

        public string raw { get; set; }

        public Dictionary<MediaSourceQualityType, string> urlSequence { get; private set; }//from high to low

        /// <summary>
        /// Json.NET calls this after the properties are filled, so urlSequence then holds all five
        /// quality keys. A quality missing from the JSON still gets an entry, with a null URL.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            urlSequence = new Dictionary<MediaSourceQualityType, string>();
            urlSequence.Add(MediaSourceQualityType.type_raw, this.raw);
            urlSequence.Add(MediaSourceQualityType.type_4K, this.type4K);
            urlSequence.Add(MediaSourceQualityType.type_3k, this.type3K);
            urlSequence.Add(MediaSourceQualityType.type_fullHD, this.typeFullHD);
            urlSequence.Add(MediaSourceQualityType.type_HD, this.typeHD);         
        }
    }
}
