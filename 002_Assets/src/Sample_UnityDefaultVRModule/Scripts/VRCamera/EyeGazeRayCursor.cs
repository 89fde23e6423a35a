/*
 * A gaze cursor that sits on its local z axis at the hit distance and is scaled in proportion to
 * that distance. It fades to partial alpha while auto-hide is on. Starting a gaze countdown takes
 * one of two paths. With an active Animator it queues parameter writes that Update applies one per
 * frame. Without one, a coroutine waits out the delay and calls ConfirmGazeClick. Exiting a
 * target, pressing the cursor down and disabling the cursor all stop the countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.CustomInput;
using UnityEngine;

namespace PanoramaVideoDemo.VRCamera
{
    public class EyeGazeRayCursor : RayCursorBase
    {
        private const string KEY_IS_HOVER_PARAM = "isHover";
        private const string KEY_SPEEDMULTI = "delaySpeedMultiplier";
        private const float fadeCursorAlpha = 0.4f;
        private const float defaultCursorEndScale = 0.04f;
        [SerializeField] private SpriteRenderer cursorIcon;
        [SerializeField] private Animator gazeClickCDAnimator;

        [SerializeField] private int gazeTotalFrame = 80;
        [SerializeField] private int gazeFPS = 40;
        private int defaultGazeTimeMS = 2;
        /// <summary>
        /// Animator writes are deferred here and drained one per frame in Update, so a speed write
        /// and the hover flag that follows it land on consecutive frames.
        /// </summary>
        private Queue<Action> animatorPropertySetterQueue;

        private void Awake()
        {
            SetCursorDistance(AppFeatureOption.FEATURE_VALUE_CAMERA_POINTER_DISTANCE);
            animatorPropertySetterQueue = new Queue<Action>();

            cursorIcon.enabled = AppFeatureOption.FEATURE_SWITCH_CAMERA_GAZE_VISUALPOINT;
            // This is the countdown animation's length at normal speed. With the defaults, 80 *
            // 1000 / 40 = 2000 ms, and integer division truncates any remainder.
            defaultGazeTimeMS = gazeTotalFrame * 1000 / gazeFPS;
        }

        private void Update()
        {
            if (animatorPropertySetterQueue.Count > 0)
            {
                // An entry is discarded rather than retried when the animator is missing or
                // inactive, so writes queued during that time are lost.
                if (animatorPropertySetterQueue.Peek() != null
                    && gazeClickCDAnimator != null
                    && gazeClickCDAnimator.isActiveAndEnabled)
                {
                    animatorPropertySetterQueue.Dequeue()();
                }
                else
                {
                    animatorPropertySetterQueue.Dequeue();
                }
            }
        }

        public override void DisableCursor()
        {
            StopGazeClickDelay();
            gameObject.SetActive(false);
        }

        public override void EnableCursor()
        {
            this.gameObject.SetActive(true);

            if(autoHideCursor)
            {
                cursorIcon.color = cursorIcon.color.SetAlpha(fadeCursorAlpha);
            }
        }

        public override void SetCursorAutoHide(bool shouldAutoHide)
        {
            base.SetCursorAutoHide(shouldAutoHide);
            if(shouldAutoHide)
            {
                cursorIcon.color = cursorIcon.color.SetAlpha(fadeCursorAlpha);
            }
        }

        public override void StartGazeClickDelay()
        {
            StartGazeClickDelay(DataContainer.instance.gazeClickDelayMS);
        }

        public override void StartGazeClickDelay(int customDelayTimeMS)
        {
            if (gazeClickCDAnimator != null
                    && gazeClickCDAnimator.isActiveAndEnabled)
            {
                // Any delay under 500 ms, including zero or a negative value, falls back to the
                // animation's natural length.
                if(customDelayTimeMS < 500)
                {
                    customDelayTimeMS = defaultGazeTimeMS;
                }

                if(customDelayTimeMS != defaultGazeTimeMS)
                {
                    // This speed multiplier stretches the animation to the requested time. With a
                    // 2000 ms default, a 4000 ms delay gives 0.5 and a 1000 ms delay gives 2.
                    float multiply = (1f * defaultGazeTimeMS) / customDelayTimeMS;
                    animatorPropertySetterQueue.Enqueue(() =>
                    {
                        gazeClickCDAnimator.SetFloat(KEY_SPEEDMULTI, multiply);
                    });
                }
                else
                {
                    animatorPropertySetterQueue.Enqueue(() =>
                    {
                        gazeClickCDAnimator.SetFloat(KEY_SPEEDMULTI, 1);
                    });
                }

                animatorPropertySetterQueue.Enqueue(() =>
                {
                    gazeClickCDAnimator.SetBool(KEY_IS_HOVER_PARAM, true);
                });
            }
            else
            {
                // Without a usable animator the countdown is a plain timer, and the 500 ms floor
                // above does not apply on this path.
                StartCoroutine(StartGazeClickDelay_RawTime(customDelayTimeMS));
            }
        }
        private IEnumerator StartGazeClickDelay_RawTime(int customDelayTimeMS)
        {
            yield return new WaitForSeconds(customDelayTimeMS / 1000f);
            ConfirmGazeClick();
        }

        public override void StopGazeClickDelay()
        {
            // This cancels a pending timed confirm. The hover-false write is queued even when no
            // countdown is running.
            StopAllCoroutines();
            // The queue is created in Awake, so it can still be null if this runs before Awake.
            if (animatorPropertySetterQueue != null)
            {
                animatorPropertySetterQueue.Enqueue(() =>
                {
                    gazeClickCDAnimator.SetBool(KEY_IS_HOVER_PARAM, false);
                });
            }
        }

        public override void CursorDown()
        {
            StopGazeClickDelay();
        }

        public override void CursorEnter(GameObject targetObject, Vector3 intersectionPosition, bool isInteractive)
        {
            cursorIcon.color = cursorIcon.color.SetAlpha(1f);
        }

        public override void CursorExit(GameObject targetObject)
        {
            StopGazeClickDelay();
            SetCursorDistance(AppFeatureOption.FEATURE_VALUE_CAMERA_POINTER_DISTANCE);
            if (autoHideCursor)
            {
                cursorIcon.color = cursorIcon.color.SetAlpha(fadeCursorAlpha);
            }
        }

        public override void CursorStay(GameObject targetObject, Vector3 intersectionPosition, bool isInteractive)
        {
            // Distance is measured from the rig root, or from the world origin when no
            // UserRigManager instance exists.
            float distance = Vector3.Distance(UserRigManager.GetUserCenterPosition(), intersectionPosition);
            SetCursorDistance(distance);
        }

        public override void CursorUp()
        {

        }

        public override void ConfirmGazeClick()
        {
            base.ConfirmGazeClick();
        }

        private void SetCursorDistance(float distance)
        {
            transform.localPosition = new Vector3(0, 0, distance);
            // Scale grows linearly with distance so the apparent size stays about the same. At 10
            // units, for example, the scale is 0.04 * 10 = 0.4.
            transform.localScale = Vector3.one * defaultCursorEndScale * distance;
        }
    }
}
