/*
 * Provides the non-VR backend: no head device or controller, not togglable, and the high non-VR
 * quality level. Initialize also keeps the app running in the background.
 */
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.Service.VRSystem
{
    /// <summary>
    /// VRSystemBase 參考標準環境的子類
    /// </summary>
    public class VRSystemNone : VRSystemBase
    {
        public VRSystemNone()
        {

        }

        public override void Initialize()
        {
            base.Initialize();
            // Keeps the player updating while the window is unfocused.
            Application.runInBackground = true;
        }

        public override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.NoneVR, false, false, false, AppConstant.QUALITY_LEVEL_NOVR_HIGH, false)
            {
                xrHeadDevice = XRHeadDeviceType.None,
                xrController = XRControllerDeviceType.None
            };
        }
    }
}
