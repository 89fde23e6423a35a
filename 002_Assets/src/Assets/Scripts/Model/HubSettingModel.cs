/*
 * Holds hub-wide display, timing and link-text settings, stored through the SavableData base at
 * one fixed file in Unity's persistent data path. CreateDefault gives the baseline that callers
 * override.
 */
using System.IO;

namespace PanoramaVideoDemo.Model
{
    using GalvaRio;
    using UserData;

    public class HubSettingModel : SavableData<HubSettingModel>
    {
        public bool debugMode;
        public bool disableStartAnimation;
        public int gazeClickDelayMS;
        public bool showDelete;
        public bool showWatermark;

        public string dataPolicy;
        public string cookieNotice;
        public string imprint;

        public UserSettingData defaultUserSettingData;

        public HubSettingModel() { }

        /// <summary>
        /// The path ignores instance data, so every instance maps to the same file.
        /// </summary>
        public override string filePath
        {
            get
            {
                return Path.Combine(UnityEngine.Application.persistentDataPath, AppConstant.FILE_NAME_HUBSETTING);
            }
        }

        /// <summary>
        /// Gives a 2000 ms gaze-click delay, shows delete, hides the watermark, and sets the text
        /// fields to empty rather than null.
        /// </summary>
        public static HubSettingModel CreateDefault()
        {
            var model = new HubSettingModel();
            model.debugMode = false;
            model.disableStartAnimation = false;
            model.gazeClickDelayMS = 2000;
            model.showDelete = true;
            model.showWatermark = false;
            model.dataPolicy = string.Empty;
            model.cookieNotice = string.Empty;
            model.imprint = string.Empty;

            // The user setting data must exist before SetToDefault can fill it.
            model.defaultUserSettingData = new UserSettingData();
            model.defaultUserSettingData.SetToDefault();

            return model;
        }

        public override string ToString()
        {
            return $"disableStartAnimation={disableStartAnimation}, showDelete={showDelete}, gazeClickDelayMS={gazeClickDelayMS}";
        }
    }
}
