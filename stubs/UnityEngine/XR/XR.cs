// Stand-in for Unity's legacy built-in XR (UnityEngine.XR): no headset is present. XRSettings.LoadDeviceByName and
// enabled switch the stereo view flag; InputTracking gives the head pose the host sets (the phone's sensors), recentred by Recenter.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode
    {
        CenterEye = 2,
        Head = 3,
        LeftHand = 4,
        RightHand = 5
    }

    public enum TrackingSpaceType
    {
        Stationary = 0
    }

    public struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public bool tracked { get; set; }
        public ulong uniqueID { get; set; }
    }

    public static class XRSettings
    {
        public static bool enabled { get; set; }
        public static string loadedDeviceName { get; private set; } = string.Empty;

        static XRSettings() { Engine.onReset += () => { enabled = false; loadedDeviceName = string.Empty; }; }

        /// <summary>
        /// Sets the name at once for any string, unlike Unity, which loads only a supported device
        /// and only at the start of the next frame.
        /// </summary>
        public static void LoadDeviceByName(string deviceName)
        {
            loadedDeviceName = deviceName;
        }
    }

    public static class XRDevice
    {
        public static string model { get { return string.Empty; } }

        public static bool SetTrackingSpaceType(TrackingSpaceType trackingSpaceType)
        {
            return false;
        }
    }

    public static class InputTracking
    {
        private static Quaternion s_HeadRotation = Quaternion.identity;
        private static Quaternion s_Recenter = Quaternion.identity;

        static InputTracking() { Engine.onReset += () => { s_HeadRotation = Quaternion.identity; s_Recenter = Quaternion.identity; }; }

        /// <summary>
        /// Never raised here, unlike Unity, which raises these events as nodes appear, vanish or
        /// change their tracking.
        /// </summary>
        public static event Action<XRNodeState> nodeAdded;
        public static event Action<XRNodeState> nodeRemoved;
        public static event Action<XRNodeState> trackingAcquired;
        public static event Action<XRNodeState> trackingLost;

        public static bool disablePositionalTracking { get; set; }

        // Host control: the head (phone) rotation its head-turn command sets.
        public static void SetHeadPose(Quaternion rotation)
        {
            s_HeadRotation = rotation;
        }

        public static Quaternion GetLocalRotation(XRNode node)
        {
            return node == XRNode.Head || node == XRNode.CenterEye ? s_Recenter * s_HeadRotation : Quaternion.identity;
        }

        public static Vector3 GetLocalPosition(XRNode node)
        {
            return Vector3.zero;
        }

        public static void Recenter()
        {
            s_Recenter = Quaternion.Euler(0f, -s_HeadRotation.eulerAngles.y, 0f);
        }

        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            if (!XRSettings.enabled)
                return;
            nodeStates.Add(new XRNodeState { nodeType = XRNode.Head, tracked = true, uniqueID = 1 });
            nodeStates.Add(new XRNodeState { nodeType = XRNode.CenterEye, tracked = true, uniqueID = 2 });
        }
    }
}
