/*
 * Builds the camera's rotation from sensor and touch input each Update. devicePose receives the
 * device rotation from headTracker, and devicePoseAdjust may reshape it into its own transform.
 * CamCalcUpdate then combines the device heading and pitch with the finger heading and pitch into
 * finalPose. Finger pitch is clamped so that the total stays 5° short of straight up or down, and
 * the excess is pushed back into fingerPose. finalPose is then copied or smoothed onto this
 * camera. In hardware-only mode, the raw device rotation goes straight to finalPose.
 */
using UnityEngine;
using GalvaRio;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Read input from device sensor, calculate final head rotation for camera.
    /// Head rotation can be adjusted by user finger to some extent in some scenarios.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CombinedHeadTracker : MonoBehaviour
    {
        [SerializeField]
        private Transform devicePose;

        [SerializeField]
        private Transform fingerPose;

        [SerializeField]
        private DeviceHeadAdjust devicePoseAdjust;

        [SerializeField]
        private Transform finalPose;

        [SerializeField]
        private DeviceHeadTracker headTracker;

        [Header("Options")]
        [SerializeField]
        private bool enableFingerControl;

        [SerializeField]
        private bool enableHardwareHeadTrack;

        [SerializeField]
        private bool hardwareHeadTrackOnly;

        [SerializeField]
        private bool stabilise;

        /// <summary>
        /// Smoothing factor kept across frames for the stabilised Slerp. It starts at 0.
        /// </summary>
        private float camSpeed;

        #region Magic functions

        private void Awake()
        {
            finalPose.rotation = Quaternion.identity;
        }

        private void Start()
        {

        }

        #endregion

        /// <summary>
        /// Prefers the DeviceHeadAdjust transform when one is assigned, so every heading and pitch
        /// read below uses the adjusted pose.
        /// </summary>
        private Transform GetDeviceAdjustedTransform()
        {
            if (devicePoseAdjust != null)
            {
                return devicePoseAdjust.transform;
            }
            else
            {
                return devicePose;
            }
        }

        public void CenterActualView()
        {
            // With finger control off, CamCalcUpdate ignores fingerPose, so there is nothing to
            // re-centre.
            if (!enableFingerControl)
            {
                return;
            }

            // compare local forward between final pose and fingerCamera,
            // translate finger control value;
            Vector3 finalPoseLocalFoward = GetDeviceAdjustedTransform().forward;
            Vector3 fingerPoseLocalFoward = Vector3.forward;
            // Reflecting the negated device forward about world forward mirrors its X and Y.
            // Device forward (1,0,0) gives finger forward (-1,0,0). CamCalcUpdate then turns that
            // by the device heading back to (0,0,1), which cancels the current yaw.
            var translatedFinalPoseLocalForward = Vector3.Reflect(-finalPoseLocalFoward, fingerPoseLocalFoward).normalized;

            fingerPose.forward = translatedFinalPoseLocalForward;
        }

        /// <summary>
        /// Reads the raw devicePose, not the adjusted transform. It returns identity and logs an
        /// error when devicePose is unassigned.
        /// </summary>
        protected Quaternion GetDeviceRotation()
        {
            if (devicePose == null)
            {
                Debug.LogError("Device tracker transform is null!");

                return Quaternion.identity;
            }

            return devicePose.localRotation;
        }

        #region Options

        /// <summary>
        /// Allow track rotation by camera.
        /// Normally, do set this to true. unless app fall to Oculus Platform SDK but uses OpenVR.
        /// </summary>
        public void SetHardwareHeadTrackEnable(bool enable)
        {
            enableHardwareHeadTrack = enable;
            // Clears the rotation of the adjusted transform, or of devicePose without an adjuster,
            // so a stale pose is not kept when tracking is toggled.
            GetDeviceAdjustedTransform().rotation = Quaternion.identity;
        }

        /// <summary>
        /// Allow adjust value by touch on screen.
        /// </summary>
        public void SetFingerTrackerEnable(bool enable)
        {
            // Resets the finger offset so that toggling starts from the device view.
            fingerPose.rotation = Quaternion.identity;
            enableFingerControl = enable;
        }

        public void SetHardwareOnly(bool enable)
        {
            hardwareHeadTrackOnly = enable;
        }

        #endregion

        protected void Update()
        {
            // The tracker and the adjuster must write devicePose before CamCalcUpdate reads it in
            // the same frame.
            if (enableHardwareHeadTrack)
            {
                if (headTracker != null)
                {
                    headTracker.UpdateApplyTrack(); // head rotation from HMD -> devicePoseTransfrom
                }

                if (devicePoseAdjust != null)
                {
                    devicePoseAdjust.AdjustUpdate(devicePose); // adjust devicePoseTransform
                }
            }

            if (!hardwareHeadTrackOnly)
            {
                CamCalcUpdate(); // calculate finalPose by using devicePoseTransfrom and fingerCamTransform
                ApplyCameraRotation(); // apply finalPose to camera        
            }
            else
            {
                // Hardware-only mode skips the finger input and the stabilising. Outside the
                // editor, it writes only finalPose, not the camera.
                RawHardwareUpdate();

            }
        }

        /// <summary>
        /// Calculate so-called horizontal vector(without y value)
        /// from target transform position.
        /// In some cases, farward vector don't have y value or the value is too samll,
        /// use up vector instead.
        /// </summary>
        protected Vector3 CalculatePoseFrontHorizontal(Transform targetPose)
        {
            if (targetPose == null)
            {
                return Vector3.forward;
            }

            // Set when the pose's up vector points below the horizon, that is, when the device is
            // upside-down.
            var inverted = targetPose.up.y < 0f;
            Vector3 localFoward = targetPose.forward.normalized;
            Vector3 localHorizontal;
            // When forward lies within 45° of vertical, its horizontal part is too small to give a
            // heading, so the up vector is used. Looking down, up leans the way the head faces,
            // and looking up it leans backwards, hence the negation.
            if (Vector3.Angle(localFoward, Vector3.up) < 45 || Vector3.Angle(localFoward, Vector3.down) < 45)
            {
                if (localFoward.y < 0)
                    localHorizontal = targetPose.up.SetOneValue(MethodExtend.CoordinateAxis.Y, 0).normalized;
                else
                    localHorizontal = -targetPose.up.SetOneValue(MethodExtend.CoordinateAxis.Y, 0).normalized;
            }
            else
            {
                if (!inverted)
                    localHorizontal = localFoward.SetOneValue(MethodExtend.CoordinateAxis.Y, 0).normalized;
                else
                    localHorizontal = -localFoward.SetOneValue(MethodExtend.CoordinateAxis.Y, 0).normalized;
            }

            return localHorizontal;
        }

        protected void CamCalcUpdate()
        {
            Vector3 fingerCamForward;

            if (enableFingerControl)
            {
                fingerCamForward = fingerPose.forward.normalized;
            }
            else
            {
                fingerCamForward = Vector3.forward;
            }

            Vector3 rawHMDForward = GetDeviceAdjustedTransform().forward.normalized;

            #region Calculate the horizontal front vector of camera with occlusion

            Vector3 localFingerForward = Vector3.forward;
            if (enableFingerControl)
                localFingerForward = CalculatePoseFrontHorizontal(fingerPose);
            Vector3 localDeviceForward = CalculatePoseFrontHorizontal(GetDeviceAdjustedTransform());

            #endregion

            #region Transform local finger forward to global    

            // The finger heading is taken as relative to the device heading. Device heading
            // (1,0,0) with finger heading (0,0,1) gives a final forward of (1,0,0).
            Quaternion localToWorldRotation = Quaternion.LookRotation(localDeviceForward);
            finalPose.forward = localToWorldRotation * localFingerForward;
            finalPose.eulerAngles = finalPose.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.Z, 0);

            #endregion

            #region Calculate included angle between finger forward and horizontal device forward

            float angleRangeDelta = 10f;
            // Limits finger pitch so the device and finger together stop 5° before straight up or
            // down. With the device 30° above the horizon, the angle to up is 60, giving deviceUpP
            // 55, and the angle to down is 120, giving deviceUpN -115. A finger pitch of 70 is
            // clamped to 55 with a diff of 15.
            float deviceUpP = Vector3.Angle(rawHMDForward, Vector3.up) - (angleRangeDelta * 0.5f);
            float deviceUpN = -Vector3.Angle(rawHMDForward, Vector3.down) + (angleRangeDelta * 0.5f);
            // Unsigned angle between the finger's full forward and its heading. The sign is taken
            // from forward.y just below.
            float fingerRotationOnX = Vector3.Angle(fingerCamForward, localFingerForward);
            float fingerToDeviceRotationDiff = 0;
            if (fingerCamForward.y < 0)
                fingerRotationOnX = -fingerRotationOnX;
            //fingerRotationOnX > deviceUpP 
            if (fingerRotationOnX > deviceUpP)
            {
                fingerToDeviceRotationDiff = fingerRotationOnX - deviceUpP;
                fingerRotationOnX = deviceUpP;
            }
            //fingerRotationOnX < deviceUpN 
            else if (fingerRotationOnX < deviceUpN)
            {
                fingerToDeviceRotationDiff = fingerRotationOnX - deviceUpN;
                fingerRotationOnX = deviceUpN;
            }
            // Signed device pitch, positive above the horizon.
            float deviceRotationOnX = Vector3.Angle(rawHMDForward, localDeviceForward);
            if (rawHMDForward.y < 0)
                deviceRotationOnX = -deviceRotationOnX;

            #endregion

            #region Apply rotation to finalPose

            // Negative because a positive rotation about the right axis pitches down in Unity.
            finalPose.RotateAround(finalPose.position, finalPose.right, -deviceRotationOnX - fingerRotationOnX);

            #endregion

            #region feedback diff to finger

            if (fingerToDeviceRotationDiff != 0)
            {
                // Pitches fingerPose down by the clamped excess, so its stored pitch returns to
                // the limit and later drags start from there.
                fingerPose.RotateAround(fingerPose.position, fingerPose.right, fingerToDeviceRotationDiff);
            }

            #endregion
        }

        private void RawHardwareUpdate()
        {
            if (!enableHardwareHeadTrack)
            {
                return;
            }

            finalPose.localRotation = GetDeviceRotation();

            // Only in the editor does the camera transform itself get the raw rotation in this
            // mode.
            if (PlatformSpec.IsEditor())
            {
                transform.localRotation = GetDeviceRotation();
            }
        }

        private void ApplyCameraRotation()
        {
            if (!stabilise)
            {
                ApplyCameraRotation_Direct();
            }
            else
            {
                ApplyCameraRotation_Stabilise();
            }
        }

        private void ApplyCameraRotation_Direct()
        {
            transform.rotation = finalPose.rotation;
        }

        private void ApplyCameraRotation_Stabilise()
        {
            // The angle left to the target goes through Mapping with bounds 0–30 and 0–1. Speed
            // eases 30% per frame toward that value and is zeroed below 0.03, so small gaps leave
            // the camera still.
            float stepLength = Quaternion.Angle(transform.rotation, finalPose.rotation);
            float targetSpeed = stepLength.Mapping(0, 30, 0, 1);

            camSpeed = Mathf.Lerp(camSpeed, targetSpeed, 0.3f);
            if (camSpeed < 0.03f)
                camSpeed = 0;

            transform.rotation = Quaternion.Slerp(transform.rotation, finalPose.rotation, camSpeed);
        }
    }
}
