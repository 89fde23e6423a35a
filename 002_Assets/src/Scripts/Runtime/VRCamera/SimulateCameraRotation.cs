/*
 * Editor-only mouse look. Holding Alt pitches and yaws cameraTransform, and holding Ctrl rolls it
 * when head tilt is enabled. LateUpdate copies the camera's local rotation onto extraTransforms.
 * Outside the editor, or with XR enabled, Start removes this component.
 */
using UnityEngine;
using UnityEngine.XR;
using GalvaRio;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Can control camera rotation by hold alt or ctrl+key and mouse input.
    /// Will be disabled if run on VR device.
    /// </summary>
    public class SimulateCameraRotation : MonoBehaviour
    {
        #region Private attributes

        [SerializeField]
        private bool enableHeadTiltInEditor;

        [SerializeField]
        private Transform cameraTransform;

        [SerializeField]
        private Transform[] extraTransforms;

        #endregion

        #region Magic functions

        private void Start()
        {
            if (!Application.isEditor || (Application.isEditor && XRSettings.enabled))
            {
                // Removes only this component, not its GameObject.
                Destroy(this);
            }
        }

        private void Update()
        {
            UpdateAltKey();
            
            if (enableHeadTiltInEditor)
            {
                UpdateCtrlKey();
            }
        }

        #endregion

        #region Private functions - env input

        private void UpdateAltKey()
        {
            if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
            {
                float rotX = cameraTransform.eulerAngles.x - Input.GetAxis("Mouse Y");
                // eulerAngles reports 0–360, so 350 becomes -10 before the pitch test.
                if (rotX > 180) rotX -= 360;
                // Out-of-range pitch is rejected, not clamped, so the camera stops short of
                // flipping over the pole.
                if (rotX < 90 && rotX > -90)
                    cameraTransform.eulerAngles = cameraTransform.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.X, rotX);

                float rotY = cameraTransform.eulerAngles.y + Input.GetAxis("Mouse X");
                // A single wrap keeps yaw within ±360; for example, 360.5 becomes 0.5.
                if (rotY > 360)
                {
                    rotY -= 360;
                }
                else if (rotY < -360)
                {
                    rotY += 360;
                }
                cameraTransform.eulerAngles = cameraTransform.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.Y, rotY);
            }
        }

        private void UpdateCtrlKey()
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                // Roll has no limit.
                float rotZ = cameraTransform.eulerAngles.z - Input.GetAxis("Mouse X");
                cameraTransform.eulerAngles = cameraTransform.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.Z, rotZ);
            }
        }

        #endregion

        #region Sub behaviours

        /// <summary>
        /// Runs after this frame's Update input so the extra transforms copy the final rotation, as
        /// a local rotation under their own parents.
        /// </summary>
        private void LateUpdate()
        {
            if (extraTransforms != null)
            {
                foreach (var item in extraTransforms)
                {
                    item.localRotation = cameraTransform.localRotation;
                }
            }
        }

        #endregion
    }
}
