/*
 * Main camera behaviour for flat, non-VR screens, driven by screen input only. Awake sets the
 * screen input edge limits and records the screen size, and Start applies the default horizontal
 * FOV converted to a vertical FOV for the camera's aspect. Eye cameras copy the main camera's
 * position, FOV and projection. Update polls the screen size and re-applies the edge limits when
 * the window is resized.
 */
using UnityEngine;
using UnityEngine.XR;
using GalvaRio.CustomInput;


namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Camera behaviour for non-VR device
    /// </summary>
    public class NoVRMainCameraBehaviour : CustomMainCameraBehaviour
    {
        [Header("NoVRMainCameraBehaviour")]
        [SerializeField]
        private ScreenInputDevice screenInput;

        /// <summary>
        /// Last seen screen size, compared each frame in Update to detect a resize.
        /// </summary>
        private int currentScreenWidth;

        private int currentScreenHeight;

        protected override void Awake()
        {
            base.Awake();

            screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

            currentScreenWidth = Screen.width;
            currentScreenHeight = Screen.height;

            Debug.Log("NoVRMainCameraBehaviour: created");
        }

        protected override void Start()
        {
            base.Start(); // base class will disable external screen.

            // FOV is set once here from the aspect at Start; Update does not recompute it after a
            // resize.
            SetCameraFOV(AppUtility.CalculateVerticalFOV(AppFeatureOption.FEATURE_VALUE_CAMERA_FOV_HORIZONTAL_DEFAULT, mainCam.aspect));
        }

        public override void SetEyePropertyToTargetCam(Camera targetCam, XRNode node)
        {
            // Both eyes mirror the main camera whatever the node, so they render the same flat
            // view.
            targetCam.transform.localPosition = mainCam.transform.localPosition;
            targetCam.fieldOfView = mainCam.fieldOfView;
            targetCam.projectionMatrix = mainCam.projectionMatrix;


        }

        /// <summary>
        /// Left empty because there is no VR focus to toggle on a flat screen.
        /// </summary>
        protected override void ToggleVRFocus(bool enable)
        {
        }

        public override void SwitchStereoContentMode(bool isStereoContent)
        {
            // don't need deal with it
        }

        private void Update()
        {
            // A change in either dimension triggers this; for example, going from 1920*1080 to
            // 1280*720 re-applies the edges once, after which the stored size matches again.
            if (currentScreenWidth != Screen.width || currentScreenHeight != Screen.height)
            {
                Debug.Log("NoVRMainCameraBehaviour.Update(): screen window size changed, current size=" + Screen.width + "*" + Screen.height);
                screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

                currentScreenWidth = Screen.width;
                currentScreenHeight = Screen.height;
            }
        }

    }
}
