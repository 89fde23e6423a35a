/*
 * Builds the device registration request body from an optional device code and the app's stored
 * device information.
 */
using PanoramaVideoDemo;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class RegistryRequestModel
    {
        public string deviceCode { get; set; }
        public string platform { get; set; }
        public string hardware { get; set; }
        public string appVersion { get; set; }

        /// <summary>
        /// Reads DataContainer.instance.appDeviceInfo, so that must be set before this is called. A
        /// null code becomes an empty string, the same as the default.
        /// </summary>
        public static RegistryRequestModel CreateRequestModel(string _deviceCode = "")
        {
            if (_deviceCode == null) _deviceCode = string.Empty;
            AppDeviceInfoModel sourceModel = DataContainer.instance.appDeviceInfo;
            return new RegistryRequestModel()
            {
                deviceCode = _deviceCode,
                platform = sourceModel.GetUserReadablePlatform(),
                hardware = sourceModel.GetFullString(),
                appVersion = sourceModel.appVersion
            };
        }
    }
}
