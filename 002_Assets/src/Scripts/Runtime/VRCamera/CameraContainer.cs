/*
 * Exposes the main camera, its CustomMainCameraBehaviour and the head tracker transform of one
 * camera rig prefab. Each getter returns the inspector reference unchanged, so any of them may be
 * null.
 */
using UnityEngine;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Container of different VR devices camera.
    /// </summary>
    public class CameraContainer : MonoBehaviour
    {
        [SerializeField]
        private Camera mainCamera;

        [SerializeField]
        private CustomMainCameraBehaviour customBehaviour;

        [SerializeField]
        private Transform headTrackerTransform;

        public Camera GetCamera()
        {
            return mainCamera;
        }

        public CustomMainCameraBehaviour GetCustomBehaviour()
        {
            return customBehaviour;
        }

        public Transform GetHeadTrackerTransform()
        {
            return headTrackerTransform;
        }
    }
}
