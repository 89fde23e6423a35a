/*
 * Declares the contract of a ray cursor. It can be shown or hidden, it follows the ray entering,
 * staying on and leaving objects (with the hit point and whether the target is interactive), and
 * it handles press and release and a gaze click delay. Subclasses implement all of these; the base
 * only stores the auto-hide flag and raises the confirm event.
 */
using System;
using UnityEngine;

namespace GalvaRio.CustomInput {
    // The visual cursor of a ray device; ConfirmGazeClick raises gazeClickConfirmEvent when the gaze delay ends.
    public abstract class RayCursorBase : MonoBehaviour {
        public event Action gazeClickConfirmEvent;
        /// <summary>
        /// Only stored here; the subclasses decide what it does.
        /// </summary>
        protected bool autoHideCursor;

        public abstract void EnableCursor();
        public abstract void DisableCursor();

        public virtual void SetCursorAutoHide(bool shouldAutoHide) {
            autoHideCursor = shouldAutoHide;
        }

        public abstract void StartGazeClickDelay();
        public abstract void StartGazeClickDelay(int customDelayTimeMS);
        public abstract void StopGazeClickDelay();

        public abstract void CursorEnter(GameObject targetObject, Vector3 intersectionPosition, bool isInteractive);
        public abstract void CursorStay(GameObject targetObject, Vector3 intersectionPosition, bool isInteractive);
        public abstract void CursorExit(GameObject targetObject);
        public abstract void CursorDown();
        public abstract void CursorUp();

        /// <summary>
        /// Does nothing when nobody has subscribed.
        /// </summary>
        public virtual void ConfirmGazeClick() {
            if (gazeClickConfirmEvent != null) {
                gazeClickConfirmEvent();
            }
        }
    }
}
