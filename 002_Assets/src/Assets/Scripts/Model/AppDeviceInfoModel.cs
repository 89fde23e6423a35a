namespace PanoramaVideoDemo.Model
{
    using System;
    using UnityEngine;
    using PanoramaVideoDemo.Service;
#if UNITY_2017_1_OR_NEWER
    using UnityEngine.XR;
#else
    using UnityEngine.VR;
#endif
    using GalvaRio;
    using static PanoramaVideoDemo.Service.VRSystemService;

    [Serializable]
    public class AppDeviceInfoModel
    {
        public string deviceName;
        public string devicePlatform;
        public string deviceOS;
        public string appVersion;

        // only for sending purpose
        public string userReadablePlatform;

        public AppDeviceInfoModel()
        {
            deviceName = SystemInfo.deviceModel;
            devicePlatform = Application.platform + " " + xrSystem.ToString();
            deviceOS = SystemInfo.operatingSystem;
            appVersion = Application.version;
        }

        /// <summary>
        /// Should be called by the async request. Not thread safe
        /// </summary>
        /// <returns></returns>
        public string GetUserReadablePlatform()
        {
            if (!string.IsNullOrEmpty(userReadablePlatform))
                return userReadablePlatform;

            if (xrSystem == XRSystemType.NoneVR)
            {
                userReadablePlatform = PlatformSpec.GetShortOSName() + " Desktop";
            }
            else if (!PlatformSpec.IsMobilePlatform())
            {
                userReadablePlatform = XRDevice.model;
            }
            else if (xrSystem == XRSystemType.GoogleVR)
            {
                if (xrHeadDevice == XRHeadDeviceType.Daydream)
                    userReadablePlatform = "Daydream " + SystemInfo.deviceModel;
                else
                    userReadablePlatform = PlatformSpec.GetShortOSName() + " " + SystemInfo.deviceModel;
            }
            else if (xrSystem == XRSystemType.Oculus)
            {
                userReadablePlatform = XRDevice.model;
            }

            if (PlatformSpec.IsEditor())
                userReadablePlatform = userReadablePlatform + Application.platform;

            return userReadablePlatform;
        }

        public string GetFullString()
        {
            return $"{Application.platform} {SystemInfo.deviceModel} {SystemInfo.operatingSystem} {xrSystem} {XRDevice.model}";
        }
    }
}
