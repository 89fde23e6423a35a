/*
 * Aggregates converted app data (scenes, media sources, loading texts, hub and start settings) and
 * offers a lookup by scene id plus a merged set of media URLs.
 */
namespace PanoramaVideoDemo.Model
{
    using System.Collections.Generic;

    public class ConvertedRootDataModel
    {
        public long updated;
        public List<SceneDataModel> sceneDataList;
        public List<MediaSourceData> mediaSourceList;
        public List<RollingTextGroupModel> loadingTextList;

        // not in jsonConverted. leave default
        public HubSettingModel hubSetting;

        // temporary private fields converted in SceneManager
        public int startSceneId;
        public bool trialVersion;
        public string googleAnalyticId;

        public ConvertedRootDataModel()
        {
            this.sceneDataList = new List<SceneDataModel>();
            this.mediaSourceList = new List<MediaSourceData>();
            this.loadingTextList = new List<RollingTextGroupModel>();
        }

        /// <summary>
        /// Returns the first scene whose id matches, or the type's default when none does, because
        /// List.Find works that way.
        /// </summary>
        public SceneDataModel GetSceneById(int id)
        {
            return this.sceneDataList.Find(x => x.id == id);
        }

        /// <summary>
        /// Merges the URL each source picks into one set, so two sources picking the same URL give
        /// one entry; an empty media list gives an empty set.
        /// </summary>
        public HashSet<string> GetAllUrl()
        {
            HashSet<string> result = new HashSet<string>();

            foreach (var source in this.mediaSourceList)
            {
                result.UnionWith(source.GetAppropriateURLGroup());
            }

            return result;
        }
    }
}
