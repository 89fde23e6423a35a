using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using GalvaRio;

namespace PanoramaVideoDemo.Model
{
    /// <summary>
    /// Resource management by id.
    /// SceneMedia and others shouldn't have references to media.
    /// If any reference to media occurs, should be treated as error.
    /// All media before load scenes
    /// uses same namespace IDs.
    /// No further ID mapping needed.
    /// </summary>
    [Serializable]
    public class MediaSourceData
    {
        public MediaSourceData() {}

        /// <summary>
        /// See setData()
        /// </summary>
        public MediaSourceData(int _id, MediaSourceType _sourceType, string _rawUrl)
        {
            SetData(_id, _sourceType, _rawUrl);
        }

        /// <summary>
        /// See setData(). This will automatically get id from availableUrl.
        /// availableUrl shouldn't be typeHD, 3K, 4K because it has suffix.
        /// </summary>
        /// <param name="_sourceType"></param>
        /// <param name="_rawUrl"></param>
        public MediaSourceData(MediaSourceType _sourceType, string _rawUrl)
        {
            SetData(GetMediaSourceId(_rawUrl), _sourceType, _rawUrl);
        }

        public int id { get; set; }
        public MediaSourceType sourceType { get; set; }
        public string raw { get; set; }
        public string type4K { get; set; }
        public string type3K { get; set; }
        public string typeFullHD { get; set; }
        public string typeHD { get; set; }
        [JsonIgnore]
        private Dictionary<MediaSourceQualityType, string> urlSequence { get; set; }

        public static int GetMediaSourceId(string availableUrl)
        {
            if(!GalvaRioUtility.IsUrlValid(availableUrl))
            {
                return 0;
            }

            int id = 0;
            string[] parts = Path.GetFileNameWithoutExtension(availableUrl).Split(new char[] { '-' });

            if(parts.Length < 2)
            {
                return 0;
            }

            bool parseSuccess = Int32.TryParse(parts[1], out id);

            if (!parseSuccess)
            {
                id = 0;
            }

            return id;
        }

        void SetData(int _id, MediaSourceType _sourceType, string _rawUrl)
        {
            this.id = _id;
            this.sourceType = _sourceType;

            if (_rawUrl == null) _rawUrl = string.Empty;
            this.raw = _rawUrl;
        }

        /// <summary>
        /// can be used later for fail-over option
        /// </summary>
        /// <param name="resolution4K"></param>
        /// <param name="resolution3K"></param>
        /// <param name="resolutionFullHD"></param>
        /// <param name="resolutionHD"></param>
        public void SetVideoImageData(string resolution4K, string resolution3K = "", string resolutionFullHD = "", string resolutionHD = "")
        {
            this.type4K = resolution4K;
            this.type3K = resolution3K;
            this.typeFullHD = resolutionFullHD;
            this.typeHD = resolutionHD;
            SetupUrlTestSequence(true);
        }

        private void SetupUrlTestSequence(bool reset = false)
        {
            if(urlSequence != null && urlSequence.Count == 5 && !reset)
            {
                return; // already satisfy
            }

            urlSequence = new Dictionary<MediaSourceQualityType, string>();

            urlSequence.Add(MediaSourceQualityType.type_raw, raw);
            urlSequence.Add(MediaSourceQualityType.type_4K, type4K);
            urlSequence.Add(MediaSourceQualityType.type_3k, type3K);
            urlSequence.Add(MediaSourceQualityType.type_fullHD, typeFullHD);
            urlSequence.Add(MediaSourceQualityType.type_HD, typeHD);
        }

        public string[] GetAllUrls()
        {
            return new string[] { raw, type4K, type3K, typeFullHD, typeHD };
        }

        /// <summary>
        /// For "files can fit into memory", single array is returned.
        /// The name is so long because this function is to be added later on.
        /// </summary>
        /// <returns></returns>
        public string[] GetAppropriateURLGroup(bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw)
        {
            return new string[] { GetAppropriateURL(useCustomQuality, customQuality) };
        }

        /// <summary>
        /// Return Appropriate URL for the specific media. before registered to runtime libraries.
        /// </summary>
        /// <param name="useCustomQuality">Specify requestType instead of using default options in Settings.</param>
        /// <param name="customQuality">Requested quality type.</param>
        /// <returns></returns>
        public string GetAppropriateURL(bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw)
        {
            SetupUrlTestSequence();

            if (this.sourceType == MediaSourceType.video)
            {
                return this.GetVideoAppropriateURL(useCustomQuality, customQuality);
            }
            else if (this.sourceType == MediaSourceType.image)
            {
                return GetHighestQualityURL();
            }
            else
            {
                // Without considering Settings.
                // in near future, audio Setting may be customized by role or group and apply into the logic.
                return raw;
            }
        }

        private string GetVideoAppropriateURL(bool useRequestType = false, MediaSourceQualityType requestType = MediaSourceQualityType.type_raw)
        {

            MediaSourceQualityType compareType = DataContainer.instance.userSettingData.maxVideoType;

            if (useRequestType)
            {
                compareType = requestType;
            }

            // should not happen, event on test scene (QualityTest)
            if (!useRequestType && compareType == MediaSourceQualityType.type_raw)
            {
                UnityEngine.Debug.LogError("MediaSourceData ERROR: select type is raw! If this is not test scene, shouldn't happen! check code and stacktrace!!");
            }

            if (!string.IsNullOrEmpty(urlSequence[compareType]))
            {
                return urlSequence[compareType];
            }

            if (AppFeatureOption.LOG_SWITCH_MEDIASOURCE_SELECTION_WARNING)
            {
                UnityEngine.Debug.LogWarning("MediaSourceData GetAppropriateURL: Appropriate URL not found, looking for smaller quality, id=" + this.id + " selectedType=" + compareType);
            }

            int compareValue = (int)compareType;

            foreach (var pair in urlSequence)
            {
                if (compareValue > (int)pair.Key)
                    continue;

                if (!string.IsNullOrEmpty(pair.Value))
                {
                    return pair.Value;
                }
            }


            if (AppFeatureOption.LOG_SWITCH_MEDIASOURCE_SELECTION_WARNING)
            {
                UnityEngine.Debug.LogWarning("MediaSourceData.GetAppropriateURL: Appropriate URL not found. Try loading highest quality. id=" + this.id + " selectedType=" + compareType);
            }

            return GetHighestQualityURL();
        }

        /// <summary>
        /// For offline only, grab the highest quality available.
        /// </summary>
        /// <returns></returns>
        private string GetHighestQualityURL()
        {
            if (!string.IsNullOrEmpty(type4K)) return type4K;
            if (!string.IsNullOrEmpty(raw)) return raw;
            if (!string.IsNullOrEmpty(type3K)) return type3K;
            if (!string.IsNullOrEmpty(typeFullHD)) return typeFullHD;
            if (!string.IsNullOrEmpty(typeHD)) return typeHD;
            UnityEngine.Debug.LogError("MediaSourceData.GetHighestQualityURL: none of the url available!!. id=" + this.id);
            return raw;
        }
    }
}
