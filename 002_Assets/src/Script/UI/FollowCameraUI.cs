/*
 * Rotates the object to trail the active camera's rotation on the chosen Euler axes, using a dead
 * zone. While an axis stays within flowArea degrees of the camera's angle it is left alone; once
 * outside, it eases with SmoothDamp toward the edge of that zone rather than toward the camera's
 * exact angle. LateUpdate does this every frame, GetAngleDelta handles the wrap at 0/360 degrees,
 * and SetLockRotate freezes the object by disabling the component.
 */
using UnityEngine;

namespace PanoramaVideoDemo.UI
{
    public class FollowCameraUI : MonoBehaviour
    {
        [SerializeField]
        private bool followX;
        [SerializeField]
        private bool followY;
        [SerializeField]
        private bool followZ;
        /// <summary>
        /// Half-width in degrees of the dead zone around the camera's angle; SetFlowArea changes
        /// it.
        /// </summary>
        [SerializeField]
        private float flowArea;

        /// <summary>
        /// SmoothDamp velocity per axis; reset in Awake and OnEnable so re-enabling does not resume
        /// with velocity left over from before.
        /// </summary>
        private float currentVelocityX;
        private float currentVelocityY;
        private float currentVelocityZ;
        [Space(10f)]
        [SerializeField]
        private float smoothTime = 0.3f;

        void Awake()
        {
            currentVelocityX = currentVelocityY = currentVelocityZ = 0;
        }

        void OnEnable()
        {
            currentVelocityX = currentVelocityY = currentVelocityZ = 0;
        }

        void Start()
        {
        }

        public void SetFlowArea(float newAngle)
        {
            flowArea = newAngle;
        }

        public void SetLockRotate(bool shouldLock)
        {
            if (shouldLock)
            {
                // Disabling stops LateUpdate, so the object keeps its current rotation until
                // unlocked.
                enabled = false;
            }
            else
            {
                enabled = true;
            }
        }

        /// <summary>
        /// Runs after every Update of the frame, then writes all three angles back at once.
        /// </summary>
        private void LateUpdate()
        {
            Vector3 cameraRot = UserRigManager.GetActiveCameraRotation();
            Vector3 ownRot = transform.eulerAngles;

            float newX = ownRot.x;
            float newY = ownRot.y;
            float newZ = ownRot.z;

            if (followX)
            {
                float angleDiff, cameraAngleMod;
                GetAngleDelta(ownRot.x, cameraRot.x, out angleDiff, out cameraAngleMod);
                float modAngle;
                // Inside the dead zone the axis keeps its angle unchanged.
                if (Mathf.Abs(angleDiff) > flowArea)
                {
                    if (angleDiff > 0f)
                    {
                        // The target is the zone edge on the object's side: with flowArea 20,
                        // camera y 10 and object y 50, the difference is 40, so the target is 30
                        // and the object eases from 50 to 30, not to 10.
                        modAngle = cameraAngleMod + flowArea;
                    }
                    else
                    {
                        modAngle = cameraAngleMod - flowArea;
                    }
                    newX = Mathf.SmoothDamp(ownRot.x, modAngle, ref currentVelocityX, smoothTime);
                }
            }

            if (followY)
            {
                float angleDiff, cameraAngleMod;
                GetAngleDelta(ownRot.y, cameraRot.y, out angleDiff, out cameraAngleMod);
                float modAngle;
                if (Mathf.Abs(angleDiff) > flowArea)
                {
                    if (angleDiff > 0f)
                    {
                        modAngle = cameraAngleMod + flowArea;
                    }
                    else
                    {
                        modAngle = cameraAngleMod - flowArea;
                    }
                    newY = Mathf.SmoothDamp(ownRot.y, modAngle, ref currentVelocityY, smoothTime);
                }
            }

            if (followZ)
            {
                float angleDiff, cameraAngleMod;
                GetAngleDelta(ownRot.z, cameraRot.z, out angleDiff, out cameraAngleMod);
                float modAngle;
                if (Mathf.Abs(angleDiff) > flowArea)
                {
                    if (angleDiff > 0f)
                    {
                        modAngle = cameraAngleMod + flowArea;
                    }
                    else
                    {
                        modAngle = cameraAngleMod - flowArea;
                    }
                    newZ = Mathf.SmoothDamp(ownRot.z, modAngle, ref currentVelocityZ, smoothTime);
                }
            }

            // Axes that are not followed, or that are inside the dead zone, are written back
            // unchanged.
            transform.eulerAngles = new Vector3(newX, newY, newZ);
        }

        private void GetAngleDelta(float currentAxisAngle, float cameraAxisAngle,
            out float deltaAxisAngle, out float cameraAxisAngleMod)
        {
            // When the angles sit on opposite sides of 0/360, the camera angle is shifted by 360
            // to take the short way: object 350 and camera 10 give a raw 340, so the camera
            // becomes 370 and the difference -20.
            deltaAxisAngle = (currentAxisAngle - cameraAxisAngle);
            cameraAxisAngleMod = cameraAxisAngle;
            if (deltaAxisAngle > 180f)
            {
                cameraAxisAngleMod += 360f;
            }
            else if (deltaAxisAngle < -180f)
            {
                cameraAxisAngleMod -= 360f;
            }

            deltaAxisAngle = (currentAxisAngle - cameraAxisAngleMod);
        }
    }
}
