/*
 * Holds the detected XR runtime details and defines the abstract VR backend that each platform
 * subclass completes. Initialize calls the subclass's Initialize_RuntimeInfo and then logs the
 * result, so vrRuntimeInfo stays null until Initialize has run, and every member that reads it
 * depends on that order. Each Update call compares the platform focus with the cached
 * appInputFocus and raises vrFocusChangedEvent only when the two differ. Subclasses raise the
 * reorientation and node-change events through the protected Trigger helpers. They also supply the
 * name keywords that IsControllerConnected matches against joystick names.
 */
using UnityEngine;
using GalvaRio;
using System;
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.Service.VRSystem;

namespace PanoramaVideoDemo.Service.VRSystem
{
    /// <summary>
    /// Record of the chosen XR backend, head type and controller type, plus display options. Its
    /// fields are internal, so backends in this assembly fill them, often through object
    /// initializers after construction.
    /// </summary>
    public class AppVRRuntimeInfo
    {
        internal XRSystemType xrSystem;
        internal XRHeadDeviceType xrHeadDevice;
        internal XRControllerDeviceType xrController;

        internal bool xrTogglable;
        internal bool xrDefaultEnable;
        internal bool xrHighQuality;
        internal bool extraScreen;
        internal int graphicQualityLevel;

        /// <summary>
        /// Head and controller start as None, and the bool and int options keep their defaults
        /// (false and 0) unless the longer constructor sets them.
        /// </summary>
        public AppVRRuntimeInfo(XRSystemType initXRSystem)
        {
            this.xrSystem = initXRSystem;
            this.xrHeadDevice = XRHeadDeviceType.None;
            this.xrController = XRControllerDeviceType.None;
        }
        /// <summary>
        /// Chains to the one-argument constructor first, so head and controller begin as None and
        /// callers assign them afterwards.
        /// </summary>
        public AppVRRuntimeInfo(XRSystemType initXRSystem, bool togglable, bool defaultEnable, bool highQuality, int qualityLevel, bool mirrorScreen) : this(initXRSystem)
        {
            xrTogglable = togglable;
            xrDefaultEnable = defaultEnable;
            xrHighQuality = highQuality;
            graphicQualityLevel = qualityLevel;
            extraScreen = mirrorScreen;
        }

        public override string ToString()
        {
            return string.Format("System={0}, Head={1}, Controller={2}", this.xrSystem, this.xrHeadDevice, this.xrController);
        }
    }

    /// <summary>
    /// 這個類是用來向不同 powered by 系統、API 來理解當前系統的狀態和資訊。
    /// </summary>
    public abstract class VRSystemBase
    {
        /// <summary>
        /// Watches the center-eye, head and both hand nodes by default. Focus starts as true, so
        /// the first Update raises vrFocusChangedEvent only if the app is actually unfocused.
        /// </summary>
        public VRSystemBase()
        {
            m_DetectNodeChange = new HashSet<UnityEngine.XR.XRNode> { UnityEngine.XR.XRNode.CenterEye, UnityEngine.XR.XRNode.Head, UnityEngine.XR.XRNode.LeftHand, UnityEngine.XR.XRNode.RightHand };
            appInputFocus = true;
        }


        protected HashSet<UnityEngine.XR.XRNode> m_DetectNodeChange;
        protected bool appInputFocus;

        public virtual HashSet<UnityEngine.XR.XRNode> detectNodeChange
        {
            get
            {
                return m_DetectNodeChange;
            }
        }

        public AppVRRuntimeInfo vrRuntimeInfo { get; protected set; }

        public event Action reOrientationEvent;
        public event Action<bool> vrFocusChangedEvent;
        public event Action nodeChangedEvent;

        #region Public API

        public virtual void Initialize()
        {
            Initialize_RuntimeInfo();
            Debug.Log(@"VRSystemBase.Initialize(): RuntimeInfo: " + vrRuntimeInfo.ToString());
        }

        public abstract void Initialize_RuntimeInfo();

        /// <summary>
        /// Returns true only when a controller type is set and at least one joystick name contains
        /// every keyword from GetControllerNameKeyword. For example, the keywords {"Touch", "Left"}
        /// match "Touch - Left" but not "Touch - Right".
        /// </summary>
        public virtual bool IsControllerConnected(UnityEngine.XR.XRNode nodeType)
        {
            if (vrRuntimeInfo.xrController == XRControllerDeviceType.None)
                return false;

            // 假如沒有同名控制器連線，則判斷為沒有連線。
            var connectedController = UnityEngine.Input.GetJoystickNames();
            bool matchedController = connectedController.Any(x =>
            {
                foreach (var keyword in GetControllerNameKeyword(nodeType))
                {
                    if (!x.Contains(keyword))
                        return false;
                }
                return true;
            });

            if (matchedController)
                return true;
            else
                return false;
        }
        protected virtual string[] GetControllerNameKeyword(UnityEngine.XR.XRNode nodeType)
        {
            return new string[] { string.Empty };
        }

        public virtual void Update()
        {
            Update_AppFocusState();
        }

        protected void Update_AppFocusState()
        {
            // The cached flag is updated before the event is raised, and the inequality check
            // makes the event fire once per transition instead of on every call.
            if (HasVRFocus() != appInputFocus)
            {
                appInputFocus = HasVRFocus();
                TriggerFocusChanged(appInputFocus);
            }
        }
        /// <summary>
        /// Overridable focus source; the base class reads Unity's application focus.
        /// </summary>
        protected virtual bool HasVRFocus()
        {
            return Application.isFocused;
        }
        #endregion
        /// <summary>
        /// The null checks in these helpers skip raising an event that has no subscribers, because
        /// invoking a null delegate would throw.
        /// </summary>
        protected void TriggerReOrientation()
        {
            if (reOrientationEvent != null)
                reOrientationEvent();
        }
        protected void TriggerFocusChanged(bool isFocus)
        {
            if (vrFocusChangedEvent != null)
                vrFocusChangedEvent(isFocus);
        }
        protected void TriggerNodeChangedEvent()
        {
            if (nodeChangedEvent != null)
                nodeChangedEvent();
        }

        /// <summary>
        /// Does nothing by default; backends that can toggle stereo rendering override it.
        /// </summary>
        public virtual void SwitchStereoView(bool enableStereo)
        {
        }
    }
}
