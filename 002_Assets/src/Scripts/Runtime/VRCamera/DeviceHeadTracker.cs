using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Track the head rotation of device.
    /// </summary>
    public class DeviceHeadTracker : MonoBehaviour
    {
        #region Magic functions

        private void Awake()
        {
            if (Application.isEditor)
            {
                // In the editor this component removes itself, so head rotation is never read from
                // InputTracking there.
                Destroy(this);
                return;
            }
        }

        private IEnumerator Start()
        {
            // wait 3 times until sensors be ready
            yield return null;
            yield return null;
            yield return null;
            // Runs three frames after Start, since each null yield waits one frame.
            Recenter();
        }

        private void Update()
        {
            // Applied in Update, LateUpdate and FixedUpdate, so the transform carries the latest
            // head pose in every phase.
            UpdateApplyTrack();
        }

        private void LateUpdate()
        {
            UpdateApplyTrack();
        }

        private void FixedUpdate()
        {
            UpdateApplyTrack();
        }

        #endregion

        /// <summary>
        /// UpdateApplyTrack is called by other components.
        /// Don't call it expect for debug purpose
        /// (high unity version doesn't support use InputTracking's static method among multi-frames event funnctions. )
        /// </summary>
        public void UpdateApplyTrack()
        {
            UpdateVRCamTrack();
        }

        #region Work functions

        private void UpdateVRCamTrack()
        {
            // Overwrites the whole local rotation, so rotation set elsewhere on this transform is
            // lost on each call.
            transform.localRotation = InputTracking.GetLocalRotation(XRNode.Head);
        }

        #endregion

        /// <summary>
        /// Feedback to device API, recalculate head rotataion.
        /// </summary>
        public void Recenter()
        {
            InputTracking.Recenter();
        }

    }
}
