/*
 * Fills runtime info for the OpenVR runtime: enabled by default, high quality, desktop quality
 * level and a mirror screen. The head type is guessed from substrings of XRDevice.model, and the
 * controller is always the generic type. Controller keywords pair a fixed name with a side word
 * for the base joystick-name check.
 */
using UnityEngine;
using UnityEngine.Video;
using PanoramaVideoDemo.Service;
using UnityEngine.XR;
using GalvaRio;

namespace PanoramaVideoDemo.Service.VRSystem
{
    /// <summary>
    /// VRSystemBase 參考標準環境的子類
    /// </summary>
    public class VRSystemOpenVR : VRSystemBase
    {
        public const string VR_CONTROLLER_OPENVR_CONTROLLER = "OpenVR Controller";

        public VRSystemOpenVR()
        {
        }

        public override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.OpenVR, false, true, true, AppConstant.QUALITY_LEVEL_VR_DESKTOP, true);
            // A null model is logged as an error and falls back to Unknown. A model containing
            // neither substring also ends as Unknown.
            if (XRDevice.model != null)
            {
                // XRDevice.model: Returns the HMD device name if HMD SDK is initialized, or empty string if no HMD is connected.
                if (XRDevice.model.Contains(@"Oculus"))
                {
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.OculusRift;
                }
                else if (XRDevice.model.Contains(@"Vive"))
                {
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.HTCVive;
                }
                else
                {
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.Unknown;
                }
            }
            else
            {
                Debug.LogError(@"VRSystemOpenVR.Initialize_RuntimeInfo(), XRDevice.model is null");
                vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.Unknown;
            }

            // Set after head detection, whatever head was found.
            vrRuntimeInfo.xrController = XRControllerDeviceType.SteamVRGenericController;
        }

        /// <summary>
        /// Every node other than LeftHand, head nodes included, gets the "Right" keyword.
        /// </summary>
        protected override string[] GetControllerNameKeyword(XRNode nodeType)
        {
            return new string[]
            {
                VR_CONTROLLER_OPENVR_CONTROLLER,
                nodeType==UnityEngine.XR.XRNode.LeftHand?"Left":"Right"
            };
        }
    }
}
