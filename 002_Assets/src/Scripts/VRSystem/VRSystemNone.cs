using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.Service.VRSystem
{
    /// <summary>
    /// VRVRSystem 參考標準環境的子類
    /// </summary>
    public class VRSystemNone : VRSystemBase
    {
        public VRSystemNone()
        {

        }

        public override void Initialize()
        {
            base.Initialize();
            Application.runInBackground = true;
        }

        public override void Initialize_RuntimeInfo()
        {
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.NoneVR, false, false, false, 1, false)
            {
                xrHeadDevice = XRHeadDeviceType.None,
                xrController = XRControllerDeviceType.None
            };
        }
    }
}
