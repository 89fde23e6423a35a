/*
 * Describes one media scene from the API. Once Json.NET has filled it, it derives its view and
 * stereo layout and the set of scene ids it leads to directly. The layout comes from substrings of
 * desc and of the JSON "type" field. relatedSceneIds collects targets from mediaLink and menu
 * hotspots, from navigation controls and from the end actions. ApiRootModel later widens each set
 * with scenes reachable through other scenes.
 */
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiMediaModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public string desc { get; set; }

        [JsonProperty("type")]
        public string typeString { get; set; }
        [JsonIgnore]
        public SceneViewType viewType { get; private set; }
        [JsonIgnore]
        public SceneStereoType stereoType { get; private set; }

        public string mediaType { get; set; }

        public long updated { get; set; }
        public string thumb { get; set; }
        public string spatialAudioMedia { get; set; }

        public ApiMainMediaSourceModel source { get; set; }

        public ApiHotspotModel[] hotspots { get; set; }
        public ApiMenuModel menu { get; set; }
        public ApiControlElementModel[] controls { get; set; }

        public bool resetHiddenScenes { get; set; }

        public int endAction { get; set; }
        public int endActionOverride { get; set; }
        public bool hideItemsAfterPlay { get; set; }
        public int maxItems { set; get; }
        public bool randomOrder { set; get; }

        /// <summary>
        /// Filled here with direct targets only; ApiRootModel's OnDeserialized adds the indirect
        /// ones afterwards.
        /// </summary>
        [JsonIgnore]
        public HashSet<int> relatedSceneIds { get; private set; }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            //scene view type
            viewType = SceneViewType.sphere;//default
            // Only a description containing CubemapFB32 switches to a cube view; a null desc keeps
            // the sphere default.
            if (desc != null && desc.Contains("CubemapFB32"))
            {
                viewType = SceneViewType.cube;
            }

            //scene stereo type
            if (string.IsNullOrEmpty(typeString))
            {
                // The checks run in order, so "360" wins over "3DTB" and "3DLR" in a string
                // holding both. A non-empty string matching none of them leaves stereoType at its
                // enum default.
                stereoType = SceneStereoType.none;
            }
            else if (typeString.Contains("360"))
            {
                stereoType = SceneStereoType.none;
            }
            else if (typeString.Contains("3DTB"))
            {
                stereoType = SceneStereoType.topBottom;
            }
            else if (typeString.Contains("3DLR"))
            {
                stereoType = SceneStereoType.leftRight;
            }

            // Runs last, when the hotspot and control arrays are already populated and can be
            // scanned.
            GatherRelatedMediaIds();
        }

        private void GatherRelatedMediaIds()
        {
            relatedSceneIds = new HashSet<int>();
            //hotpsots
            if (hotspots != null)
            {
                foreach (var item in hotspots)
                {
                    // mediaLink hotspots accept target id 0, while menu hotspots and controls
                    // require a positive id and end actions any non-zero one.
                    if (item.type.Equals(HotspotType.mediaLink.ToString()) && item.attributes.targetMediaId >= 0)
                    {
                        relatedSceneIds.Add(item.attributes.targetMediaId);
                    }
                    if (item.type.Equals(HotspotType.menu.ToString()))
                    {
                        // Menu hotspots contribute only their endActionOverride, and only when it
                        // is positive.
                        if (item.attributes.endActionOverride > 0) relatedSceneIds.Add(item.attributes.endActionOverride);
                    }
                }
            }

            //control
            if (controls != null)
            {
                foreach (var item in controls)
                {
                    // Only back, forward, home and previous controls are scanned; every other
                    // control type is skipped.
                    if (!(item.type == CommandType.back.ToString()
                        || item.type == CommandType.forward.ToString()
                        || item.type == CommandType.home.ToString()
                        || item.type == CommandType.previous.ToString()
                        ))
                    {
                        continue;
                    }

                    if (item.attr.targetMediaId > 0)
                    {
                        relatedSceneIds.Add(item.attr.targetMediaId);
                    }
                }
            }

            //endAction
            if (endAction != 0)
            {
                // Any non-zero end action is recorded as a scene id, e.g. endAction 7 adds 7.
                relatedSceneIds.Add(endAction);
            }

            if (endActionOverride != 0)
            {
                relatedSceneIds.Add(endActionOverride);
            }

        }

        public bool HasMenu()
        {
            // True only when the JSON held a non-null menu object.
            return this.menu != null;
        }
    }
}
