/*
 * Sets this object's rotation from a raw device pose each time CombinedHeadTracker calls
 * AdjustUpdate. The heading blends the horizontal direction of forward with that of the up vector,
 * weighted by how steeply the device points. A pitch equal to forward's elevation is then applied.
 */
using UnityEngine;
using GalvaRio;

namespace PanoramaVideoDemo.VRCamera
{
    public class DeviceHeadAdjust : MonoBehaviour
    {
        /// <summary>
        /// Adjust transform by using external Transform as data source.
        /// </summary>
        /// <param name="rawDevicePose"></param>
        public void AdjustUpdate(Transform rawDevicePose)
        {
            #region Get raw vector from source transform

            Vector3 hmdLocalForward = rawDevicePose.forward.normalized;

            Vector3 customizedUp;
            Vector3 referenceUp;
            bool useUpSideDown = false;

            // When looking level or up, the negated up vector leans the way the head faces. When
            // looking down, up itself does. A Y sign on the wrong side marks an upside-down device
            // and is mirrored.
            if (hmdLocalForward.y >= 0)
            {
                referenceUp = Vector3.up;

                customizedUp = -rawDevicePose.up.normalized;

                if (customizedUp.y > 0)
                {
                    useUpSideDown = true;
                    customizedUp = customizedUp.SetOneValue(MethodExtend.CoordinateAxis.Y, -customizedUp.y);
                }
            }
            else
            {
                referenceUp = Vector3.down;

                customizedUp = rawDevicePose.up.normalized;
                if (customizedUp.y < 0)
                {
                    useUpSideDown = true;
                    customizedUp = customizedUp.SetOneValue(MethodExtend.CoordinateAxis.Y, -customizedUp.y);
                }
            }

            #endregion

            Vector3 finalFoward;

            // Elevation relative to the reference, passed through Mapping with bounds 0–90 and
            // 0–1. A forward 60° above the horizon is 30° from up, giving angleDiff 60. A level
            // gaze gives 0.
            float angleDiff = 90 - Vector3.Angle(hmdLocalForward, referenceUp);
            float angleDiffFactor = angleDiff.Mapping(0, 90, 0, 1);
            Vector3 hmdHorizontalVector = GetHorizontalVector(hmdLocalForward, false);
            Vector3 customizedHorizontalVector = GetHorizontalVector(customizedUp, false);


            #region from original to customized

            // A vertical source yields a zero heading, so the other vector's heading is used as it
            // is.
            if (customizedHorizontalVector.sqrMagnitude == 0)
            {
                finalFoward = hmdHorizontalVector;
            }
            else if (hmdHorizontalVector.sqrMagnitude == 0)
            {
                finalFoward = customizedHorizontalVector;
            }
            else if (!useUpSideDown)
            {
                float angleHmdHorzFormalUp = Vector3.Angle(hmdHorizontalVector, customizedHorizontalVector);
                float angleStep = angleHmdHorzFormalUp * angleDiffFactor;
                // The heading moves from forward's heading toward up's heading by the factor's
                // share of the angle between them. For example, 40° apart with factor 0.5 rotates
                // 20°. A level gaze keeps forward's heading, and a steep one takes up's.
                finalFoward = Vector3.RotateTowards(hmdHorizontalVector, customizedHorizontalVector, Mathf.Deg2Rad * angleStep, 1);
            }
            else
            {
                float angleHmdHorzFormalUp = 180 - Vector3.Angle(hmdHorizontalVector, customizedHorizontalVector);
                float angleStep = angleHmdHorzFormalUp * (1 - angleDiffFactor);
                // When upside-down, the heading starts from up's heading and moves toward
                // forward's by the supplementary angle times (1 - factor).
                finalFoward = Vector3.RotateTowards(customizedHorizontalVector, hmdHorizontalVector, Mathf.Deg2Rad * angleStep, 1);
            }

            #endregion

            transform.forward = finalFoward;

            float angleFromY = 90 - Vector3.Angle(hmdLocalForward, Vector3.up);
            // A forward 30° above the horizon gives angleFromY 30, and rotating by -30 about right
            // pitches up 30°.
            transform.RotateAround(transform.position, transform.right, -angleFromY);
        }

        /// <summary>
        /// Crossing world up with the source gives a horizontal right vector, and turning that by
        /// -90° about Y gives the heading. For example, (1,1,0) gives a cross of (0,0,-1), which
        /// turns to (1,0,0). Only false is passed here.
        /// </summary>
        private Vector3 GetHorizontalVector(Vector3 sourceVector, bool isInverted)
        {
            // head look in vertical straight
            if (sourceVector.x == 0 && sourceVector.z == 0)
            {
                return Vector3.zero;
            }

            if (!isInverted)
            {
                Vector3 horzRight = Vector3.Cross(Vector3.up, sourceVector).normalized;
                return Quaternion.Euler(0, -90, 0) * horzRight;
            }
            else
            {
                Vector3 horzRight = Vector3.Cross(sourceVector, Vector3.up).normalized;
                return Quaternion.Euler(0, -90, 0) * horzRight;
            }
        }

    }
}
