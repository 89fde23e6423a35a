/*
 * Receives ray hits on an object with a Collider and turns them into UnityEvents, counting active
 * rays so that several devices hitting at once produce one in event and one out event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace GalvaRio.CustomInput {
    [RequireComponent(typeof(Collider))]
    public class RayInputReaction : InputReaction {
        public bool blockRay = false;
        public bool highPriority = false;
        public bool lowPriority = false;
        public bool gazeDelayClickConfirm = false;
        public bool gazeDelayClickConfirmUseCustomTime = false;
        [RangeAttribute(500, 10000)]
        public int gazeDelayClickConfirmCustomTimeMS = 2000;

        [Space(10)]
        public UnityEvent onRayInEvent;
        public UnityEvent onRayOutEvent;
        public UnityEvent onRayDownEvent;
        public UnityEvent onRayUpEvent;
        public UnityEvent onConfirmEvent;

        /// <summary>
        /// Number of rays currently on this object; reset to zero on enable and disable, so a
        /// leftover count does not suppress the next onRayInEvent.
        /// </summary>
        private int activeRayCount;

        protected override void Awake() {
            base.Awake();

            activeRayCount = 0;

            if (highPriority && lowPriority) {
                Debug.LogError("RayInputReaction.Awake() this object have both high and low priority. name=" + gameObject.name);
            }
        }


        private void OnDisable() {
            activeRayCount = 0;
        }

        private void OnEnable() {
            activeRayCount = 0;
        }

        public void RayIn() {
            // Example: two devices calling RayIn give count 2 and one onRayInEvent; one RayOut
            // leaves 1 and fires nothing; the second reaches 0 and fires up then out.
            if (activeRayCount == 0) {
                onRayInEvent.Invoke();
            }
            activeRayCount++;
        }

        public void RayOut() {
            activeRayCount--;
            // Clamping keeps an unmatched RayOut from pushing the count below zero, which would
            // swallow the next RayIn event.
            if (activeRayCount < 0) {
                activeRayCount = 0;
            }

            if (activeRayCount == 0) {
                onRayUpEvent.Invoke(); //! Force Up event if ray extra.
                onRayOutEvent.Invoke();
            }
        }

        public void RayDown() {
            onRayDownEvent.Invoke();
        }

        public void RayUp() {
            onRayUpEvent.Invoke();
        }

        public void Confirm() {
            onConfirmEvent.Invoke();
        }
    }
}
