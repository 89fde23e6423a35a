/*
 * Main camera component for phone viewing that switches between stereo cardboard mode and flat
 * screen-drag mode. Awake looks up a CombinedHeadTracker on the same object, hides the gaze ray
 * input, sets the screen input edge limits and registers with VRSystemService for stereo mode
 * changes. When stereo mode turns on, the tracker is set hardware-only, gaze input and gaze click
 * are enabled, screen input is disabled and local rotation is cleared. Turning it off reverses
 * these, recenters the view and restores the default FOV.
 */
using UnityEngine;
using GalvaRio.CustomInput;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Main camera behaviour component for non-headset/cardboard VR.
    /// </summary>
    public class CardboardMainCameraBehaviour : UnityCameraBehaviour, IStereoModeChangedListener
    {
        [Header("CardboardMainCameraBehaviour")]

        [SerializeField]
        private DeviceHeadTracker deviceTracker;

        [SerializeField]
        private ScreenInputDevice screenInput;

        [Header("Debug CardboardMainCameraBehaviour")]

        [SerializeField]
        protected LineRenderer finalPoseDebugLine;

        private CombinedHeadTracker combinedTracker;

        #region Magic functions
        protected override void Awake()
        {
            base.Awake();
            // Looked up on this same GameObject; OnStereoModeChanged skips the tracker call when
            // it is absent.
            combinedTracker = GetComponent<CombinedHeadTracker>();

            // Gaze starts hidden because the flat mode is the initial state; only entering stereo
            // mode shows it again.
            gazeInput.gameObject.SetActive(false);

            screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

            PanoramaVideoDemo.Service.VRSystemService.AddStereoModeChangeListener(this);

            // debug property
            if (finalPoseDebugLine != null)
            {
                finalPoseDebugLine.enabled = showDebugLine;
            }

            Debug.Log("CardboardMainCameraBehaviour: created");
        }

        #endregion

        #region implement CustomMainCameraBehaviour

        /// <summary>
        /// Empty on purpose, so gaze visibility follows stereo mode alone instead of the base class
        /// toggling the gaze object.
        /// </summary>
        public override void SetGazeActive(bool shouldActive)
        {
            
        }

        public override void SwitchStereoContentMode(bool isStereoContent)
        {
            base.SwitchStereoContentMode(isStereoContent);
        }

        #endregion

        # region implement IStereoModeChangedListener

        public void OnStereoModeChanged(bool enable)
        {

            # region focus disable/enable

            if (combinedTracker != null)
            {
                combinedTracker.SetHardwareOnly(enable);
            }

            gazeInput.gameObject.SetActive(enable);
            gazeInput.SetEnableGazeClick(enable);
            // Screen drag and gaze input are exclusive: each mode enables exactly one of them.
            screenInput.enabled = !enable;
            
            if (!enable)
            {
                LookAtCenterForward();
                // The vertical FOV is derived from the default horizontal FOV and the current
                // aspect, so wider screens get a smaller vertical angle.
                SetCameraFOV(AppUtility.CalculateVerticalFOV(AppFeatureOption.FEATURE_VALUE_CAMERA_FOV_HORIZONTAL_DEFAULT, mainCam.aspect));
            }

            #endregion

            #region camera parameter

            if (enable)
            {
                // Clears any rotation left on this transform when entering stereo mode.
                transform.localRotation = Quaternion.identity;
            }

            #endregion
        }

        #endregion

        public override void LookAtCenterForward()
        {
            // Delegates to the combined tracker, so it relies on the lookup done in Awake.
            combinedTracker.CenterActualView();
        }

    }
}
