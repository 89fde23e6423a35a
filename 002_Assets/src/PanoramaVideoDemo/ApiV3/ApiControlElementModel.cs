/*
 * Maps API data into app models: ApiControlElementModel turns its type string and optional attr
 * into a SceneCommandModel, and ApiErrorReportModel gathers device details and error text into one
 * flat report.
 */
using GalvaRio;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.Model;
using Newtonsoft.Json;


namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiControlElementParameterModel
    {
        public int targetMediaId { get; set; }
        public float playBackPosition { get; set; }
        public int audioVolume { get; set; }

        /// <summary>
        /// Converts the position from seconds to whole milliseconds. For example, 2.5 becomes 2500,
        /// and the int cast drops any fraction of a millisecond.
        /// </summary>
        public SceneCommandParameterModel CreateCommandParameter()
        {
            // The nested initializer sets members on the targetSceneEntry that the new model
            // already holds; it does not create a new entry.
            return new SceneCommandParameterModel()
            {
                targetSceneEntry = { targetSceneId = targetMediaId, targetSceneStartTimeMs = (int)(playBackPosition*1000) }
            };
        }
    }

    public class ApiControlElementModel
    {
        public string type { get; set; }
        public bool centerTouch { get; set; }
        public ApiControlElementParameterModel attr { get; set; }

        public SceneCommandModel CreateSceneCommandModel()
        {
            // CommandType.none is handed to the parser as its default value.
            var elementType = AppUtility.ParseStringToEnum<CommandType>(type, CommandType.none);

            var model = new SceneCommandModel(elementType);
            // Without attr, the command keeps whatever parameters its constructor gave it.
            if (attr != null)
            {
                model.parameters = attr.CreateCommandParameter();
            }

            return model;
        }

    }

    public class ApiErrorReportModel
    {
        public string deviceCode;
        public string deviceName;
        public string deviceOS;
        public string appVersion;
        public string apiUrl;
        public int errorCode;
        public string userMsg;
        public string techMsg;
        public string stackTrace;

        /// <summary>
        /// deviceInfo must not be null, because its fields are read directly.
        /// </summary>
        public ApiErrorReportModel(AppDeviceInfoModel deviceInfo, string _deviceCode, string _apiUrl, int _errorCode, string _userMsg, string _techMsg, string _stackTrace)
        {
            deviceCode = _deviceCode;
            deviceName = deviceInfo.deviceName;
            deviceOS = deviceInfo.deviceOS;
            appVersion = deviceInfo.appVersion;
            apiUrl = _apiUrl;
            errorCode = _errorCode;
            userMsg = _userMsg;
            techMsg = _techMsg;
            stackTrace = _stackTrace;
        }

    }
}
