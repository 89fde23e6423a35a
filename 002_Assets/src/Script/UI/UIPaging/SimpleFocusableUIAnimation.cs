/*
 * Moves a RectTransform back along local z while focused. One frame after Start it records the
 * origin and a focused position deltaPos further back, and UpdateValue places the rect between the
 * two. SetFocusOn and SetFocusOff switch the base animation on or off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalvaRio;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.UI {
    [RequireComponent(typeof(RectTransform))]
    public class SimpleFocusableUIAnimation : SimpleSwitchAnimationBase {
        [SerializeField]
        float deltaPos;//how much should be let the UI move back, in case it could be occluded by other UI that stack behind

        RectTransform rectTransform;

        Vector3 originPos;
        Vector3 focusedPos;

        bool ready;

        protected override float thresholdStatusOn {
            get {
                return 0.0f;
            }
        }
        protected override float valueSpeed {
            get {
                return 8.0f;
            }
        }


        protected override void Awake() {
            base.Awake();
            rectTransform = GetComponent<RectTransform>();
            ready = false;
        }

        protected override void Start() {
            base.Start();

            StartCoroutine(DelayStart());
        }

        /// <summary>
        /// Until this runs, ready stays false and UpdateValue ignores every value, so nothing moves
        /// from an unrecorded origin.
        /// </summary>
        IEnumerator DelayStart() {
            yield return null;
            originPos = rectTransform.localPosition;
            focusedPos = originPos.SetOneValue(MethodExtend.CoordinateAxis.z, originPos.z - deltaPos);

            ready = true;
        }

        public void SetFocusOn() {
            Switch(true, false);
        }

        public void SetFocusOff() {
            Switch(false, false);
        }



        /// <summary>
        /// A linear blend: with origin z 0 and deltaPos 20, the focused z is -20, so value 0 keeps
        /// z at 0, 0.5 gives -10 and 1 gives -20.
        /// </summary>
        protected override void UpdateValue(float value) {
            if (!ready) {
                return;
            }

            rectTransform.localPosition = originPos + (focusedPos - originPos) * value;
        }

    }
}
