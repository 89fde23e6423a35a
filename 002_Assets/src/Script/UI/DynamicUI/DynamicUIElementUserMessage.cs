/*
 * A text box that scales and fades in, or fades out, through coroutines. These run on
 * coroutineContext, which defaults to this element in Awake but can be swapped for another
 * MonoBehaviour. The running coroutine is kept in animCoroutine until it finishes, and IsDoingAnim
 * reports it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIElementUserMessage : DynamicUIElementBase {
        [SerializeField]
        Text msgTextComponent;

        [SerializeField]
        RectTransform boxTransform;
        [SerializeField]
        CanvasGroup canvasGroup;

        MonoBehaviour coroutineContext;//for animation, support mono script without need Dynamic UI Element Base

        Coroutine animCoroutine;

        protected override void Awake() {
            base.Awake();
            if (coroutineContext == null) {
                coroutineContext = this;
            }
        }

        public void SetCoroutineContext(MonoBehaviour newContext) {
            coroutineContext = newContext;
        }

        public void SetTextSize(int newSize) {
            msgTextComponent.fontSize = newSize;
        }

        public void SetText(string newText) {
            msgTextComponent.text = newText;
        }

        const float SPEED = 3.0f;
        /// <summary>
        /// Each call starts a new coroutine and overwrites animCoroutine, even if another is still
        /// running.
        /// </summary>
        public void SetTextShow(bool show) {
            if (show) {
                animCoroutine = coroutineContext.StartCoroutine(DoOpenAnim());
            } else {
                animCoroutine = coroutineContext.StartCoroutine(DoCloseAnim());
            }
        }

        public void SetTextDirectHide() {
            boxTransform.localScale = Vector3.zero;
            canvasGroup.alpha = 0f;
        }

        public bool IsDoingAnim() {
            return animCoroutine != null;
        }

        /// <summary>
        /// With SPEED 3 the factor rises about 3 per second, so at 60 frames per second it gains
        /// 0.05 a frame and reaches 1 in about 20 frames. The clamp makes the final pass set scale
        /// and alpha to exactly 1, and animCoroutine clears one frame later.
        /// </summary>
        IEnumerator DoOpenAnim() {
            float factor = 0f;
            while (factor < 1) {
                boxTransform.localScale = new Vector3(factor, factor, factor);
                canvasGroup.alpha = factor;

                factor += SPEED * Time.smoothDeltaTime;
                if (factor > 1)
                    factor = 1;
                yield return null;
            }
            boxTransform.localScale = new Vector3(factor, factor, factor);
            canvasGroup.alpha = factor;

            yield return null;
            animCoroutine = null;
        }

        /// <summary>
        /// Only alpha falls from 1 to 0, at the same rate, and the box keeps its scale;
        /// SetTextDirectHide, by contrast, also collapses the scale to zero.
        /// </summary>
        IEnumerator DoCloseAnim() {
            float factor = 1f;
            while (factor > 0) {
                canvasGroup.alpha = factor;

                factor -= SPEED * Time.smoothDeltaTime;
                if (factor < 0)
                    factor = 0;
                yield return null;
            }
            canvasGroup.alpha = factor;

            yield return null;
            animCoroutine = null;
        }
    }
}
