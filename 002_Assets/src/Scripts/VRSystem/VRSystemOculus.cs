/*
 * Fills runtime info for the Oculus runtime, choosing head and controller types from the platform
 * and device model. It also supplies the joystick-name keywords that the base
 * IsControllerConnected searches for. Android builds get the high mobile quality level and no
 * mirror screen. Other platforms get desktop quality, a mirror screen and hand controllers.
 */
using GalvaRio;
using System;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;

namespace PanoramaVideoDemo.Service.VRSystem
{
    /// <summary>
    /// VRSystemBase 的 Oculus 子類
    /// </summary>
    public class VRSystemOculus : VRSystemBase
    {
        #region 靜態參數區
        public const string VR_CONTROLLER_OCULUS_TOUCH = "Oculus Touch";
        public const string VR_CONTROLLER_OCULUS_TOUCH_RIGHT = "Oculus Touch Controller - Right";
        public const string VR_CONTROLLER_OCULUS_RIFT_REMOTE = "Oculus Remote";
        public const string VR_CONTROLLER_OCULUS_GO_CONTROLLER = "Oculus Tracked Remote - Right";
        #endregion

        #region Public API
        public VRSystemOculus()
        {
        }

        public override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.Oculus, false, true, true, PlatformSpec.IsAndroid() ? AppConstant.QUALITY_LEVEL_VR_MOBILE_HIGH : AppConstant.QUALITY_LEVEL_VR_DESKTOP, PlatformSpec.IsAndroid() ? false : true);
            if (PlatformSpec.IsAndroid())
            {
                // An exact match on the model string selects the standalone head and controller
                // pair. Any other Android model falls back to the other mobile pair.
                if (XRDevice.model.Equals("Oculus Go"))
                {
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.OculusGo;
                    vrRuntimeInfo.xrController = XRControllerDeviceType.OculusGoController;
                }
                else
                {
                    vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.GearVR;
                    vrRuntimeInfo.xrController = XRControllerDeviceType.GearVRController;
                }
            }
            else
            {
                vrRuntimeInfo.xrHeadDevice = XRHeadDeviceType.OculusRift;
                vrRuntimeInfo.xrController = XRControllerDeviceType.OculusTouch;
            }
        }
        protected override string[] GetControllerNameKeyword(XRNode nodeType)
        {
            // Hand controllers need both the family name and a side word. A LeftHand query gives
            // {touch name, "Left"}, and every other node gives "Right". Any other controller type
            // uses the single remote name, whatever the node.
            if (vrRuntimeInfo.xrController == XRControllerDeviceType.OculusTouch)
            {
                return new string[] { VR_CONTROLLER_OCULUS_TOUCH, nodeType == UnityEngine.XR.XRNode.LeftHand ? "Left" : "Right" };
            }
            else
            {
                return new string[] { VR_CONTROLLER_OCULUS_GO_CONTROLLER };
            }
        }
        #endregion
    }
}
