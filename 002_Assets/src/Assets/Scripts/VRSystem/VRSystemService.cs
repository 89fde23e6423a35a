using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ExComponent;
using UnityEngine.XR;

using PanoramaVideoDemo.Service.VRSystem;

/// <summary>
/// VR system service.
/// Support reorientation action, node detect event, node change event, stereo change listener and report useful state.
/// </summary>
namespace PanoramaVideoDemo.Service
{

    /// <summary>
    /// VR system service.
    /// </summary>
    public static class VRSystemService
    {
        private const bool debugIsStereoOn = false;

        private static VRSystemBase vrSystem;

        /// <summary>
        /// Is vr device togglable? on Win, is has HMD then it is true, on Android it always false.
        /// </summary>
        /// <value><c>true</c> if is VR togglable; otherwise, <c>false</c>.</value>
        public static bool isVRTogglable { get { return vrSystem.vrRuntimeInfo.xrTogglable; } }
        /// <summary>
        /// Is HQ Mode for vr device?
        /// </summary>
        /// <value><c>true</c> if is high quality; otherwise, <c>false</c>.</value>
        public static bool isHighQuality { get { return vrSystem.vrRuntimeInfo.xrHighQuality; } }
        /// <summary>
        /// quality level for vr device
        /// </summary>
        /// <value>The suggest quality.</value>
        public static int suggestQualityLevel { get { return vrSystem.vrRuntimeInfo.graphicQualityLevel; } }
        /// <summary>
        /// use more screen to obtain higher ppi.
        /// </summary>
        /// <value><c>true</c> if use external screen; otherwise, <c>false</c>.</value>
        public static bool useExternalScreen { get { return vrSystem.vrRuntimeInfo.extraScreen; } }
        /// <summary>
        /// Gets the xr system.
        /// </summary>
        /// <value>The xr system.</value>
        public static XRSystemType xrSystem { get { return vrSystem.vrRuntimeInfo.xrSystem; } }
        /// <summary>
        /// Gets the type of the xr head device.
        /// </summary>
        /// <value>The type of the xr head device.</value>
        public static XRHeadDeviceType xrHeadDevice { get { return vrSystem.vrRuntimeInfo.xrHeadDevice; } }
        /// <summary>
        /// Gets the type of the xr controller device.
        /// </summary>
        /// <value>The type of the xr controller device.</value>
        public static XRControllerDeviceType xrControllerDevice { get { return vrSystem.vrRuntimeInfo.xrController; } }

        /// <summary>
        /// Last VRNodes refreshed.
        /// New node and node lost event will appear if you call <see cref="RefreshNodes"/>
        /// </summary>
        public static List<XRNodeState> xrNodeList { get; private set; }

        /// <summary>
        /// Runs on first access to any static member. The lists are created before InitRuntimeInfo
        /// because the node handlers subscribed there refresh xrNodeList, and the stereo state
        /// needs vrSystem's runtime info, so it comes after.
        /// </summary>
        static VRSystemService()
        {
            Debug.Log("VRSystemService static ctor called. VRSystemService will be initialized");

            // init lists here
            xrNodeList = new List<XRNodeState>();
            stereoChangedListenerList = new List<IStereoModeChangedListener>();

            InitRuntimeInfo();
           
            InitSetStereoView();

            PrintBasicStatus();
            // The list is only filled by RefreshNodes, so this logs whatever it holds at this
            // point.
            PrintCurrentNodeStatus();
        }

        static void InitRuntimeInfo()
        {
            // vrSystem is assigned before the InputTracking handlers are attached, since every
            // handler reads vrSystem.detectNodeChange.
            vrSystem = new VRSystemGoogleVR();
            //Android Warning:
            //Calling UnityEngine.XR.XRDevice methods may cause your application to crash due to differences between the Google VR and legacy XR runtime's APIs. Remove all uses of this API and consider using Google VR's API instead.
            XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);

            InputTracking.disablePositionalTracking = false;
            InputTracking.nodeAdded += OnXRNodeAdded;
            InputTracking.nodeRemoved += OnXRNodeRemoved;
            InputTracking.trackingAcquired += OnXRNodeTracked;
            // Lost tracking is reported through the removal handler, so subscribers see it as the
            // node being gone (false).
            InputTracking.trackingLost += OnXRNodeRemoved;

            vrSystem.Initialize();

            vrSystem.reOrientationEvent += () =>
            {
                Debug.Log("VRSystemService onVRReorientationTriggerEvent triggered.");
                if (onVRReorientationTriggerEvent != null)
                    onVRReorientationTriggerEvent();
            };
            vrSystem.vrFocusChangedEvent += (isFocused) => {
                // Focus changes are dropped while AppManager has no instance.
                if (AppManager.instance != null)
                    AppManager.instance.FireAppFocusChangeEvent(isFocused);
            };
            vrSystem.nodeChangedEvent += OnNodeChanged;
        }
        /// <summary>
        /// call reorinetationbutton when recentered.
        /// </summary>
        public static event System.Action onVRReorientationTriggerEvent;

        /// <summary>
        /// Raises the on VR node exist changed event event.
        /// </summary>
        public static event System.Action<XRNode, bool> onVRNodeExistChangedEvent;
        /// <summary>
        /// Raises the on node changed event.
        /// Node addded/removed, node tracked/lost.
        /// </summary>
        public static event System.Action onNodeChangedEvent;

        #region StereoView
        /// <summary>
        /// Is VR stereo mode enabled ?
        /// </summary>
        public static bool stereoViewEnabled { get; private set; }

        static void InitSetStereoView()
        {
            // Non-togglable devices take the device default; otherwise the value stays false until
            // SwitchVRView sets it.
            if (!isVRTogglable)
            {
                stereoViewEnabled = vrSystem.vrRuntimeInfo.xrDefaultEnable;
            }
            else if (UnityEngine.Application.isEditor)
            {
                stereoViewEnabled = false;
            }
        }
        #endregion //StereoView
        /// <summary>
        /// Prints the basic status.
        /// </summary>
        private static void PrintBasicStatus()
        {
            var infoDict = new Dictionary<string, string>() {
                { "XRSettings.enabled", XRSettings.enabled.ToString() },
				{ "XRDevice.model", XRDevice.model.ToString() },
			};
            AppUtility.PrintDictLog("VRSystemService.PrintBasicStatus(): Here are the infos", infoDict);
        }

        private static void PrintCurrentNodeStatus()
        {
            var debugOutput = new Dictionary<string, string> {
                { "Input.GetJoystickNames()", MethodExtend.EnumerableToString(Input.GetJoystickNames()) },
				{ "InputTracking.GetNodeStates() Count", xrNodeList.Count.ToString()}
			};
            int i = 0;
            foreach (XRNodeState node in xrNodeList)
            {
                debugOutput.Add("Node" + i, node.nodeType + " " + (node.tracked ? "tracked" : "untracked") + " " + node.uniqueID);
                ++i;
            }
            AppUtility.PrintDictLog("VRSystemService.PrintCurrentNodeStatus(): Node Updated, here are the nodes:", debugOutput);
        }

        /// <summary>
        /// Determines whether this instance is controller available the specified nodeType.
        /// </summary>
        /// <returns><c>true</c> if this instance is controller available the specified nodeType; otherwise, <c>false</c>.</returns>
        /// <param name="nodeType">Node type.</param>
        public static bool IsControllerAvailable(XRNode nodeType)
        {
            // Needs both the device's own connection report and a tracked entry in the last
            // refreshed node list, so the result can be stale until RefreshNodes runs again.
            return vrSystem.IsControllerConnected(nodeType) && (xrNodeList.Exists(x => x.nodeType == nodeType) && xrNodeList.Find(x => x.nodeType == nodeType).tracked);
        }


        /// <summary>
        /// Gets the name of the audio output device.
        /// Do not disable audio in monitor, or headphone will be automatically disabled also.
        /// </summary>
        /// <returns>The audio output device.</returns>
        public static string GetAudioOutputDevice()
        {
            if (PlatformSpec.IsWindows())
            {
                if (xrHeadDevice == XRHeadDeviceType.OculusRift)
                {
                    return AppConstant.VR_AUDIO_RIFT;
                }
                else if (xrHeadDevice == XRHeadDeviceType.HTCVive)
                {
                    return AppConstant.VR_AUDIO_HTCVIVE;
                }
            }
            // Empty for non-Windows platforms and for any other headset type.
            return string.Empty;
        }

        #region XR Node Check Event
        /// <summary>
        /// Refreshs the nodes.
        /// </summary>
        public static void RefreshNodes()
        {
            // GetNodeStates clears and refills the same list instance, so references to xrNodeList
            // held elsewhere see the new nodes.
            InputTracking.GetNodeStates(xrNodeList);
            PrintCurrentNodeStatus();
        }
        static void OnXRNodeAdded(XRNodeState newNodeState)
        {
            // Node types the VR system does not watch are ignored entirely: no refresh and no
            // events.
            if (!vrSystem.detectNodeChange.Contains(newNodeState.nodeType))
                return;
            Debug.Log("VRSystemService.OnXRNodeAdded() New node added, type=" + newNodeState.nodeType);
            // The list is refreshed before the event fires, so subscribers read current node
            // states.
            OnNodeChanged();
            if (onVRNodeExistChangedEvent != null)
                onVRNodeExistChangedEvent(newNodeState.nodeType, newNodeState.tracked);
        }

        static void OnXRNodeRemoved(XRNodeState oldNodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(oldNodeState.nodeType))
                return;
            Debug.Log("VRSystemService.OnXRNodeRemoved() node removed, type=" + oldNodeState.nodeType);
            OnNodeChanged();
            if (onVRNodeExistChangedEvent != null)
                onVRNodeExistChangedEvent(oldNodeState.nodeType, false);
        }

        static void OnXRNodeTracked(XRNodeState newNodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(newNodeState.nodeType))
                return;
            Debug.Log("VRSystemService.OnXRNodeTracked() node tracked, type=" + newNodeState.nodeType);
            OnNodeChanged();
            if (onVRNodeExistChangedEvent != null)
                onVRNodeExistChangedEvent(newNodeState.nodeType, true);
        }

        static void OnXRNodeLost(XRNodeState nodeState)
        {
            if (!vrSystem.detectNodeChange.Contains(nodeState.nodeType))
                return;
            Debug.Log("VRSystemService.OnXRNodeLost() node track lost, type=" + nodeState.nodeType);
            OnNodeChanged();
            if (onVRNodeExistChangedEvent != null)
                onVRNodeExistChangedEvent(nodeState.nodeType, false);
        }

        static void OnNodeChanged()
        {
            Debug.Log("VRSystemService.OnNodeChanged() node change called");
            RefreshNodes();

            if (onNodeChangedEvent != null)
                onNodeChangedEvent();
        }

        #endregion //XR Node Check
        #region Stereo VR Set listener
        static List<IStereoModeChangedListener> stereoChangedListenerList;
        /// <summary>
        /// Adds the stereo mode change listener.
        /// </summary>
        /// <param name="listener">VR mode listener.</param>
        public static void AddStereoModeChangeListener(IStereoModeChangedListener listener)
        {
            stereoChangedListenerList.Add(listener);
            // The listener gets the current state at once; adding the same listener twice means it
            // is notified twice.
            listener.OnStereoModeChanged(stereoViewEnabled);// when add a new component, send it's status directlly
        }
        #endregion // Stereo VR Set listener

        #region VR Stereo/flat view Control
        /// <summary>
        /// Refreshs the VR view.
        /// YES! I think you need it.
        /// </summary>
        public static void RefreshVRView()
        {
            SwitchVRView(stereoViewEnabled);
        }
        /// <summary>
        /// Switchs the VR view. Will also change the back action to v to flat.
        /// </summary>
        public static void SwitchVRView()
        {
            SwitchVRView(!stereoViewEnabled);
        }
        /// <summary>
        /// Disables the stereo view, used as back action.
        /// </summary>
        static void DisableStereoView()
        {
            SwitchVRView(false);
        }
        /// <summary>
        /// Switchs to VR view or flat view.
        /// After called it will :
        /// 1. Switch or refresh the vr view
        /// 2. Set the back action to disable the stereo view while it is enabled.
        /// 3. send event to all IStereoModeChangedListener
        /// </summary>
        /// <param name="enableVR">If set to <c>true</c> enable vr.</param>
        private static void SwitchVRView(bool enableVR)
        {
            Debug.Log("VRSystemService try SwitchVRView to " + enableVR);
            if (isVRTogglable)
            {
                // On non-togglable devices the requested value is ignored, but the current state
                // is still re-applied and broadcast.
                stereoViewEnabled = enableVR;
            }
            else
            {
                Debug.Log("VRSystemService isVRTogglable is false, so SwitchVRView is " + stereoViewEnabled);
            }

            // delay some time to let instantiate text and picture on screen
            if (AppManager.instance != null)
                AppManager.instance.StartCoroutine(StereoModeChangeDelay(stereoViewEnabled));
            else
            {
                vrSystem.SwitchStereoView(stereoViewEnabled);
                StereoModeChange(stereoViewEnabled);
            }

            if (isVRTogglable)
            {
                if (enableVR)
                {

                    // While stereo is on, Back turns it off instead of navigating.
                    NavigationManager.SetOverrideBackAction(DisableStereoView);
                }
                else
                {
                    NavigationManager.UnsetOverrideBackAction(DisableStereoView);
                }
            }
            // force do this !!! sometimes when backActionController unset override back action will cause node change
            OnNodeChanged();

        }



        /// <summary>
        /// Updates the VR system.
        /// Can be called periodically in case of HMD removed.
        /// </summary>
        public static void Update()
        {
            // Must be driven from outside; nothing here calls it.
            vrSystem.Update();
        }

        /// <summary>
        /// Switch the stereo view and notify the listeners.
        /// run after 1 frame for further instantiate
        /// </summary>
        static IEnumerator StereoModeChangeDelay(bool enable)
        {
            // run after 1 frame for further instantiate
            yield return null;
            vrSystem.SwitchStereoView(enable);
            StereoModeChange(enable);
        }

        static void StereoModeChange(bool enable)
        {
            List<IStereoModeChangedListener> removeList = new List<IStereoModeChangedListener>();
            foreach (var trackComponent in stereoChangedListenerList)
            {
                // The static object.Equals uses UnityEngine.Object's equality, so destroyed
                // listeners compare equal to null and are dropped.
                if ((!Equals(trackComponent, null)))
                {
                    try
                    {
                        trackComponent.OnStereoModeChanged(enable);
                    }
                    catch
                    {
                        // A listener that throws is dropped and the rest are still notified.
                        removeList.Add(trackComponent);
                    }
                }
                else
                {
                    removeList.Add(trackComponent);
                }
            }
            // Removal happens after the loop because changing a List during foreach throws
            // InvalidOperationException.
            foreach (var trackComponent in removeList)
            {
                stereoChangedListenerList.Remove(trackComponent);
            }
            removeList.Clear();
        }

        #endregion // VR Stereo/flat view Control



    }

}
