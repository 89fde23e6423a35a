/*
 * Describes one hub by name and icon, together with its API and hub settings.
 */
namespace PanoramaVideoDemo.Model
{
    public class HubInfoModel
    {
        public HubInfoModel() { }

        public string hubName { get; set; }
        // equals to RegistryHubModel.iconUrl
        public string iconUrl { get; set; }

        public PanoramaVideoDemo.Model.AppSettingModel apiSetting { get; set; }
        public HubSettingModel hubSetting { get; set; }

        /// <summary>
        /// Reads apiSetting.apiUrl, so apiSetting must be set before this is called.
        /// </summary>
        public override string ToString()
        {
            return $"{hubName} url={apiSetting.apiUrl}";
        }
    }
}
