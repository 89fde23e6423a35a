/*
 * In the editor without XR, copies the source's world rotation into this object's local rotation
 * every LateUpdate. Otherwise it removes itself in Start.
 */
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.VRCamera
{
    public class SimulateSubCameraFollower : MonoBehaviour
    {
        [SerializeField]
        private Transform sourceTransform;

        #region Magic functions

        private void Start()
        {
            if(!Application.isEditor || (Application.isEditor && XRSettings.enabled))
            {
                Destroy(this);
            }
        }

        private void LateUpdate()
        {
            transform.localRotation = sourceTransform.rotation;
        }

        #endregion

    }
}
