using UnityEngine;
using UnityEngine.XR;
using GalvaRio.CustomInput;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Main camera behaviour component for headsets VR.
    /// </summary>
    public class UnityCameraBehaviour : CustomMainCameraBehaviour
    {
        #region Configuration attributes

        [Header("UnityCameraBehaviour", order = 2)]
        [SerializeField]
        protected RayInputDevice gazeInput;

        [SerializeField]
        protected RayCursorBase eyeCursorPrefab;

        #endregion


        #region Magic functions

        protected override void Awake()
        {
            base.Awake();

            gazeInput.SetEnableCursor(true);

            if (eyeCursorPrefab != null)
            {
                var eyeCursorGo = Instantiate(eyeCursorPrefab, gazeInput.transform, false);
                gazeInput.SetNewCursor(eyeCursorGo);
            }

            Debug.Log("UnityCameraBehaviour: created");
        }

        protected override void Start()
        {
            base.Start(); // base class will disable external screen.

            if (VRSystemService.xrHeadDevice == XRHeadDeviceType.GearVR)
            {
                gazeInput.SetEnableGazeClickDefaultConfirmButton(true);
            }
        }

        #endregion

        /// <summary>
        /// Set the fork gaze reaction for internal usage.
        /// Call it when the stereo display func changed, or current UI object has changed.
        /// </summary>
        public virtual void SetGazeActive(bool shouldActive)
        {
            Debug.Log("UnityCameraBehaviour.SetGazeActive() set gaze active=" + shouldActive);

            gazeInput.gameObject.SetActive(shouldActive);
        }

        #region implementation of CustomMainCameraBehaviour

        public override void SetEyePropertyToTargetCam(Camera targetCam, XRNode node)
        {
            // Unity Behaviour do nothing here.
        }

        public override void SwitchStereoContentMode(bool isStereoContent)
        {
            // Do switch if and only if the switch flag is allowed.
            if (AppFeatureOption.FEATURE_SWITCH_CAMERA_POINTER_STEREO_AUTOHIDE)
            {
                gazeInput.SetAutoHideCursor(isStereoContent);
            }

            // If user set 2 eyes It doesn't mean that use 2 camera to render scene.
            // If isStereoContent == false the sub cameras will be disabled.
            if (leftCam != null && rightCam != null)
            {
                leftCam.gameObject.SetActive(isStereoContent);
                rightCam.gameObject.SetActive(isStereoContent);

                if (isStereoContent)
                {
                    leftCam.fieldOfView = mainCam.fieldOfView;
                    rightCam.fieldOfView = mainCam.fieldOfView;
                }
            }
        }

        public override void Reorientation()
        {
            InputTracking.Recenter();
        }

        public override void SetVisualElementVisible(bool shouldVisible)
        {
            gazeInput.SetEnableCursor(shouldVisible);
        }

        protected override void ToggleVRFocus(bool enable)
        {
            gazeInput.enabled = enable;
        }

        #endregion

    }

}
