using UnityEngine;
using GalvaRio;

namespace PanoramaVideoDemo.VRCamera
{
    /// <summary>
    /// Track the head rotation of user's finger.
    /// </summary>
    public class FingerHeadTracker : MonoBehaviour
    {
        [SerializeField]
        private Transform fingerPose;

        // Start is called before the first frame update
        void Start()
        {

        }

        /// <summary>
        /// Adjust cam value by using finger drag.
        /// </summary>
        /// <param name="deltaPos"></param>
        public void OnRawTouchMoveV2(Vector2 deltaPos)
        {
            Vector2 rotOffset = 20f * deltaPos / Screen.dpi;

            // rot x
            fingerPose.RotateAround(fingerPose.position, Vector3.up, -rotOffset.x);

            // rot y
            var rotY = rotOffset.y;
            if (Vector3.Angle(fingerPose.up, Vector3.down) > 5)
            {
                float rotLimitY = Vector3.Angle(fingerPose.up, Vector3.down) - 5;

                if (Mathf.Abs(rotY) > rotLimitY)
                {
                    if (fingerPose.forward.y > 0 && rotY < 0)
                        rotY = rotY > 0 ? rotLimitY : -rotLimitY;
                    else if (fingerPose.forward.y < 0 && rotY > 0)
                        rotY = rotY > 0 ? rotLimitY : -rotLimitY;
                }

            }
            else
            {
                if ((fingerPose.forward.y > 0 && rotY < 0) || (fingerPose.forward.y < 0 && rotY > 0))
                    rotY = 0;
            }

            fingerPose.RotateAround(fingerPose.position, fingerPose.right, rotY);
        }

    }
}
