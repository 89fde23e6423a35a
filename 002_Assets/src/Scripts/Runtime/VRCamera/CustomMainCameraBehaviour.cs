/*
 * Abstract base for a main camera rig. Awake caches the Camera, runs InitCamera without a setter
 * and subscribes to the static app-focus and reorientation events, which OnDestroy unsubscribes.
 * Start destroys the external screen camera when VRSystemService reports it unused. Subclasses
 * supply focus toggling, per-eye camera setup and stereo switching, and call
 * OnStereoPropertyChanged to notify listeners.
 */
using UnityEngine;
using UnityEngine.XR;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// The based controller for VR main camera object,
    /// mainly does stereo rendering setting and platform related functions,
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public abstract class CustomMainCameraBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Backing field for mainCam, so the property works even when it is read before Awake.
        /// </summary>
        private Camera m_MainCam;

        [SerializeField]
        protected Camera leftCam;

        [SerializeField]
        protected Camera rightCam;

        [SerializeField]
        protected Camera externalScreenCam;

        [Header("Debug CustomMainCameraBehaviour")]

        [SerializeField]
        protected bool showDebugLine;

        [SerializeField]
        protected LineRenderer mainCamDebugLine;

        protected Camera mainCam
        {
            get
            {
                // Unity's null check is also true for a destroyed component, so the camera is
                // fetched again.
                if (m_MainCam == null)
                {
                    m_MainCam = GetComponent<Camera>();
                }

                return m_MainCam;
            }
        }

        public event System.Action stereoPropertyChanged;

        #region Magic functions

        protected virtual void Awake()
        {
            m_MainCam = GetComponent<Camera>();

            InitCamera();
            // These are static events, so the matching removal in OnDestroy is needed to drop
            // references to this instance.
            AppManager.onAppFocusEvent += ToggleVRFocus;
            VRSystemService.onVRReorientationTriggerEvent += Reorientation;

            // debug property
            if (mainCamDebugLine != null)
            {
                // Applied once at Awake, so later changes to showDebugLine have no effect.
                mainCamDebugLine.enabled = showDebugLine;
            }
        }
        protected virtual void Start()
        {
            if (!VRSystemService.useExternalScreen && externalScreenCam != null)
            {
                Destroy(externalScreenCam.gameObject);
                // Clearing the field lets subclasses see the camera as absent right away, since
                // Destroy takes effect at the end of the frame.
                externalScreenCam = null;
            }
        }
        protected virtual void OnDestroy()
        {
            AppManager.onAppFocusEvent -= ToggleVRFocus;
            VRSystemService.onVRReorientationTriggerEvent -= Reorientation;
        }

        #endregion

        #region Camera manager

        /// <summary>
        /// The optional setter receives the main camera, and a null setter does nothing.
        /// </summary>
        public virtual void InitCamera(System.Action<Camera> mainCamParamSetter = null)
        {
            mainCamParamSetter?.Invoke(mainCam);
        }

        #endregion
        #region Abstract interface
        public virtual void LookAtCenterForward()
        {

        }

        public virtual void Reorientation()
        {

        }

        /// <summary>
        /// Fully transparent to user.
        /// Generally do hide/show on head tracker.
        /// </summary>
        /// <param name="shouldVisible"></param>
        public virtual void SetVisualElementVisible(bool shouldVisible)
        {

        }

        protected abstract void ToggleVRFocus(bool enable);

        public abstract void SetEyePropertyToTargetCam(Camera targetCam, XRNode node);

        public abstract void SwitchStereoContentMode(bool isStereoContent);

        /// <summary>
        /// C# lets only the declaring class invoke an event, so subclasses raise it through this
        /// method.
        /// </summary>
        protected void OnStereoPropertyChanged()
        {
            stereoPropertyChanged?.Invoke();
        }

        #endregion

        public virtual void SetCameraFOV(int targetFOV)
        {
            mainCam.fieldOfView = targetFOV;
        }

    }
}
