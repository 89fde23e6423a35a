/*
 * Turns a hub registry entry into a HubInfoModel. CreateHubInfoModel copies the name and icon and
 * asks the nested RegistryHubSetting for two objects: an AppSettingModel built from the API URL
 * and multi-hub flag, and a HubSettingModel built from defaults plus two flags. The API URL is
 * derived from apiRoot when it was left empty. StandardResponseCheckModel separately holds a
 * response's success flag, code and reason.
 */
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.Model.ApiV3
{
    using Newtonsoft.Json;

    // Subset of Hub api v3 model
    // (v1 GlobalHubDataModel, v2 SingleHubAppDataModel)

    public class RegistryHubModel
    {
        public RegistryHubModel() { }

        public string hubName { get; set; }
        public string iconUrl { get; set; }
        public RegistryHubSetting apiSetting { get; set; }

        /// <summary>
        /// apiSetting must be non-null here, since both settings objects are built from it.
        /// </summary>
        public HubInfoModel CreateHubInfoModel()
        {
            return new HubInfoModel()
            {
                hubName = this.hubName,
                iconUrl = this.iconUrl,
                apiSetting = this.apiSetting.CreateAppSetting(),
                hubSetting = this.apiSetting.CreateHubSetting(),
            };
        }
    }

    public class RegistryHubSetting
    {
        public RegistryHubSetting() { }

        public string apiUrl { get; set; }
        public string apiRoot { get; set; }

        public bool enableMultiHub { get; set; }
        public bool showDelete { get; set; }
        public bool autoDownload { get; set; }
        public bool defaultEnableStereoView { get; set; }
        public bool debugMode { get; set; }

        /// <summary>
        /// Fills apiUrl only when it is empty and apiRoot is not, so an explicitly given apiUrl is
        /// never replaced.
        /// </summary>
        public void TrySetApiUrl()
        {
            if (string.IsNullOrEmpty(apiUrl) && !string.IsNullOrEmpty(apiRoot))
                apiUrl = AppUtility.GetUrlRoot(apiRoot);
        }

        /// <summary>
        /// Calling this also stores any derived apiUrl on this object, so later calls reuse it.
        /// </summary>
        public AppSettingModel CreateAppSetting()
        {
            AppSettingModel settingModel = new AppSettingModel();
            if (string.IsNullOrEmpty(apiUrl))
                TrySetApiUrl();
            settingModel.apiUrl = apiUrl;
            settingModel.enableMultiHub = enableMultiHub;
            return settingModel;
        }

        public HubSettingModel CreateHubSetting()
        {
            // Starting from defaults means every field except showDelete and debugMode keeps its
            // default value.
            HubSettingModel settingModel = HubSettingModel.CreateDefault();
            settingModel.showDelete = showDelete;
            settingModel.debugMode = debugMode;

            return settingModel;
        }

    }

    public class StandardResponseCheckModel
    {
        public bool success;
        public int code;
        public string reason; // field exists only on code != 200
    }
}
