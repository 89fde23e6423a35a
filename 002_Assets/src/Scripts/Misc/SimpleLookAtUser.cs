/*
 * Turns an object so its forward axis points away from the user centre given by UserRigManager,
 * with an option to remove tilt. It aligns on Start and on each enable, and checks again one frame
 * later in case the object or the user moved. When alwaysUpdateLooking is set, it checks every
 * five frames. The cached positions let these checks skip realignment when nothing has changed.
 */
using UnityEngine;
using System.Collections;
using GalvaRio;

namespace PanoramaVideoDemo
{
    //This is an all-purpose "Align to user" script.
    //It only do first align unless alwaysUpdateLooking is set.
    public class SimpleLookAtUser : MonoBehaviour
    {
        [SerializeField] private bool lockXRotation;
        [SerializeField] private bool alwaysUpdateLooking;

        #region MEMBER
        private Vector3 userCenter;
        private Vector3 myPosition;
        #endregion

        #region EVENT
        private void Awake()
        {
        }

        private void Start()
        {
            LookAtUser();
        }

        private void OnEnable()
        {
            LookAtUser();
            StartCoroutine(DelayLookAtUser());
            if (alwaysUpdateLooking)
            {
                StartCoroutine(RefreshCoroutine());
            }
        }

        private void OnDisable()
        {
            // Clearing the cache makes the first check after re-enabling compare against zero
            // vectors.
            userCenter = Vector3.zero;
            myPosition = Vector3.zero;
        }
        #endregion


        private bool NeedRefresh()
        {
            if (userCenter != UserRigManager.GetUserCenterPosition() || myPosition != transform.position)
            {
                return true;
            }
            return false;
        }
        [ContextMenu("Execute LookAtUser")]
        private void LookAtUser()
        {
            myPosition = transform.position;
            userCenter = UserRigManager.GetUserCenterPosition();
            // Forward is the vector from the user to the object, so the object's front faces away
            // from the user. With the user at the origin and the object at (0,0,5), forward is +Z.
            transform.forward = myPosition - userCenter;
            if (lockXRotation)
            {
                // Zeroing the X Euler angle removes pitch so the object stays upright.
                transform.eulerAngles = transform.eulerAngles.SetOneValue(MethodExtend.CoordinateAxis.x, 0);
            }
        }

        IEnumerator DelayLookAtUser()
        {
            yield return null;//Wait for next frame
            if (NeedRefresh())
            {
                LookAtUser();
            }
        }
        private IEnumerator RefreshCoroutine()
        {
            // Waits five frames between checks, then starts a new copy of itself, so the check
            // keeps repeating while the coroutine runs.
            for (int i = 0; i < 5; i++)
            {
                yield return null;
            }
            if (NeedRefresh())
            {
                LookAtUser();
            }
            StartCoroutine(RefreshCoroutine());
        }
    }
}
