/*
 * Top-level API document: global app options, the loading story and the media list. After Json.NET
 * fills it, it indexes media by id. It then widens every media item's relatedSceneIds to all
 * scenes reachable from it through chains of links. Lookups by id go through GetMedia, which
 * returns null for unknown ids and logs each one once. CreateHubSettingModel copies the options
 * onto a default HubSettingModel.
 */
using GalvaRio;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiRootModel
    {
        public long updated { get; set; }
        public bool debug { get; set; }
        public ApiLoadingMsg[] loadingStory { get; set; }
        public int gazeTime { get; set; }
        public bool enableWatermark { set; get; }
        public string googleAnalyticsID { get; set; }

        public bool optionShowDelete { get; set; }
        public bool disableStartAnimation { get; set; }

        public string dataPolicyString { get; set; }
        public string cookieNoticeString { get; set; }
        public string imprintString { get; set; }

        public bool enableController { get; set; }
        public bool enableAnalytics { get; set; }
        public bool enableStreaming { get; set; }
        public string streamingQuality { get; set; }
        public bool optionAutoDownload { get; set; }
        public bool optionDefaultStereoView { get; set; }

        public int startMedia { get; set; }
        public ApiMediaModel[] media { get; set; }

        /// <summary>
        /// Ids already reported as missing, so GetMedia warns only once per id; the set is
        /// recreated empty on each deserialization.
        /// </summary>
        private HashSet<int> mediaIdNotFoundSet;

        [JsonIgnore]
        private Dictionary<int, int> mediaDict;//key: id, value: media index

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            //app finds about media, just after download api complete
            mediaIdNotFoundSet = new HashSet<int>();

            mediaDict = new Dictionary<int, int>();
            for (int i = 0; i < media.Length; i++)
            {
                mediaDict[media[i].id] = i;
            }

            // Must run after mediaDict is built, because the expansion resolves ids through
            // GetMedia. Json.NET finishes each child media object, including its OnDeserialized,
            // before this parent callback, so the direct sets already exist.
            ScanRelatedId();
        }

        private void ScanRelatedId()
        {
            foreach (var item in media)
            {
                // Copies the direct set, adds its closure and removes the scene's own id before
                // merging. Example: A→B, B→C, C→A gives A the set {B,C}. The own id stays only if
                // the direct set already held it.
                HashSet<int> newSet = new HashSet<int>(item.relatedSceneIds);
                HashSet<int> newFindIds = RetrieveAllRelatedIds(newSet);
                newSet.UnionWith(newFindIds);
                newSet.Remove(item.id);
                item.relatedSceneIds.UnionWith(newSet);
            }
        }

        private HashSet<int> RetrieveAllRelatedIds(HashSet<int> initIds)
        {
            var currentTotalSet = new HashSet<int>(initIds);
            var newFindingResultSet = new HashSet<int>(initIds);

            // Breadth-first closure: each round expands only the ids first found in the previous
            // round. Cycles end once a round finds nothing new. For {B} with B→C, C→A and A→B, the
            // rounds add C, then A, then nothing, returning {A,B,C}.
            while (newFindingResultSet.Count > 0)//end when no new find id
            {
                var tempNewTotalSet = new HashSet<int>(currentTotalSet);

                //from all new id get all id
                foreach (var item in newFindingResultSet)
                {
                    ApiMediaModel media = GetMedia(item);
                    // Unknown ids remain in the result but cannot be expanded.
                    if (media == null) continue;

                    tempNewTotalSet.UnionWith(media.relatedSceneIds);
                }

                //get new fimding result
                newFindingResultSet = new HashSet<int>(tempNewTotalSet);
                // Keeping only ids not seen before is what lets the loop stop.
                newFindingResultSet.ExceptWith(currentTotalSet);

                //reset the total set
                currentTotalSet = tempNewTotalSet;
            }
            return currentTotalSet;
        }

        public ApiMediaModel GetStartMedia()
        {
            // Null, with a warning, if startMedia is not in the list.
            return GetMedia(startMedia);
        }

        public ApiMediaModel GetMedia(int id)
        {
            ApiMediaModel result = null;
            if (mediaDict.ContainsKey(id))
            {
                result = media[mediaDict[id]];
            }
            else
            {
                // HashSet.Add returns false for an id already recorded, which keeps the warning
                // from repeating.
                bool isNewKey = mediaIdNotFoundSet.Add(id);

                if (isNewKey)
                {
                    Debug.LogWarning("RootModel: media not found! full list=" + mediaIdNotFoundSet.EnumerableToString(false));
                }
            }
            return result;
        }

        public ApiMediaModel[] GetMedias(params int[] ids)
        {
            List<ApiMediaModel> result = new List<ApiMediaModel>();
            for (int i = 0; i < ids.Length; i++)
            {
                // Missing ids are skipped, so the result can be shorter than ids. The order and
                // any duplicates of ids are kept, and each found id is looked up twice.
                var isNull = this.GetMedia(ids[i]) == null;

                if (!isNull)
                {
                    result.Add(this.GetMedia(ids[i]));
                }
            }
            return result.ToArray();
        }

        public HubSettingModel CreateHubSettingModel()
        {
            // Fields not assigned below keep HubSettingModel's default values.
            HubSettingModel result = HubSettingModel.CreateDefault();//start with default values
            result.debugMode = debug;
            result.disableStartAnimation = disableStartAnimation;
            result.showDelete = optionShowDelete;

            result.gazeClickDelayMS = this.gazeTime;
            result.showWatermark = this.enableWatermark;

            result.dataPolicy = this.dataPolicyString;
            result.cookieNotice = this.cookieNoticeString;
            result.imprint = this.imprintString;

            result.defaultUserSettingData.enableController = this.enableController;
            result.defaultUserSettingData.enableGoogleAnalytic = this.enableAnalytics;
            result.defaultUserSettingData.enableStreaming = this.enableStreaming;
            result.defaultUserSettingData.enableDownloadAllMediaAtStart = this.optionAutoDownload;
            result.defaultUserSettingData.vrModeEnableAtStart = this.optionDefaultStereoView;
            // The raw quality string goes to ConvertStrToMediaQuality, with type_fullHD passed as
            // the default argument.
            result.defaultUserSettingData.streamingQuality = AppUtility.ConvertStrToMediaQuality(this.streamingQuality, MediaSourceQualityType.type_fullHD);

            return result;
        }
    }
}
