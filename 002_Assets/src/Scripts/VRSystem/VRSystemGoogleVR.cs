/*
 * Drives a phone-based VR backend by loading a Unity XR device by name and turning
 * XRSettings.enabled on or off. This class is not a MonoBehaviour, so SwitchStereoView decides
 * whether a switch is needed and starts a coroutine on AppManager.instance. Each coroutine loads
 * the expected device, changes XRSettings.enabled over several frames and then raises the
 * node-changed event. firstTimeLoad is set in Initialize and cleared after the first
 * SwitchStereoView call, which forces that first request to run even when XRSettings.enabled
 * already matches it.
 */
using GalvaRio;
using System.Collections;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.Service.VRSystem
{
    /// <summary>
    /// VRSystemBase 的 GoogleVR 子類。
    /// 
    /// 實際是利用 XR.XRSettings 控制 GoogleVR 系統。
    /// </summary>
    public class VRSystemGoogleVR : VRSystemBase
    {

        bool firstTimeLoad;

        #region Public API

        public VRSystemGoogleVR()
        {

        }

        /// <summary>
        /// In the editor, the "none" device name is used. On a device, the head type set in
        /// Initialize_RuntimeInfo selects the name, and any head type other than that one maps to
        /// the alternative device name.
        /// </summary>
        private string GetVRDeviceName()
        {
            if (Application.isEditor)
                return AppConstant.VR_DEVICE_NONE;

            if (vrRuntimeInfo.xrHeadDevice == XRHeadDeviceType.Cardboard)
                return AppConstant.VR_DEVICE_CARDBOARD;
            else
                return AppConstant.VR_DEVICE_DAYDREAM;
        }

        public override void Initialize()
        {
            base.Initialize();

            firstTimeLoad = true;
        }

        public override void Initialize_RuntimeInfo()
        {
            // Togglable but off by default, with the low mobile quality level and no mirror
            // screen. Because the head type is fixed here, GetVRDeviceName returns the same device
            // name every time outside the editor.
            vrRuntimeInfo = new AppVRRuntimeInfo(XRSystemType.GoogleVR, true, false, false, AppConstant.QUALITY_LEVEL_VR_MOBILE_LOW, false)
            {
                xrHeadDevice = XRHeadDeviceType.Cardboard,
                xrController = XRControllerDeviceType.None
            };
        }

        /// <summary>
        /// Always reports no controller, without checking joystick names.
        /// </summary>
        public override bool IsControllerConnected(XRNode nodeType)
        {
            return false;
        }

        #endregion
        protected override string[] GetControllerNameKeyword(XRNode nodeType)
        {
            return new string[] { AppConstant.VR_CONTROLLER_GOOGLEVR_DAYDREAMCONTROLLER };
        }

        public override void SwitchStereoView(bool enableStereo)
        {
            // With no app manager there is no host for the coroutine, so the call is dropped and
            // firstTimeLoad stays set.
            if (AppManager.instance == null)
                return;

            if (enableStereo)
            {
                if (!XRSettings.enabled || firstTimeLoad)
                    AppManager.instance.StartCoroutine(EnableCardboardVR());
            }
            else
            {
                if (XRSettings.enabled || firstTimeLoad)
                    AppManager.instance.StartCoroutine(DisableCardboardVR());
            }

            firstTimeLoad = false;
        }

        private IEnumerator DisableCardboardVR()
        {
            // Waits one frame before touching XRSettings, and loads a device only when a different
            // one is loaded. Unity applies LoadDeviceByName on the following frame.
            yield return null;
            if (!XRSettings.loadedDeviceName.Equals(GetVRDeviceName()))
                XRSettings.LoadDeviceByName(GetVRDeviceName());
            yield return null;
            yield return null;
            XRSettings.enabled = false;
            yield return null;
            yield return null;
            yield return null;
            // Node-changed listeners are notified three frames after XR was disabled.
            TriggerNodeChangedEvent();
        }

        private IEnumerator EnableCardboardVR()
        {
            yield return null;
            if (!XRSettings.loadedDeviceName.Equals(GetVRDeviceName()))
                XRSettings.LoadDeviceByName(GetVRDeviceName());
            yield return null;
            XRSettings.enabled = true;
            yield return null;
            yield return null;
            // Tracking is recentered two frames after XR is enabled, and node-changed listeners
            // hear about it one frame later.
            UnityEngine.XR.InputTracking.Recenter();
            yield return null;
            TriggerNodeChangedEvent();
        }
    }
}
