/*
 * Forwards raw screen click positions and drag deltas from a bound input source to two Vector2
 * events that can be assigned in the inspector.
 */
using UnityEngine;

namespace GalvaRio.CustomInput {
    public class RawScreenInputReaction : InputReaction
    {
        /// <summary>
        /// Marked serializable so this generic UnityEvent subclass can be shown and saved in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        public class Vector2Event : UnityEngine.Events.UnityEvent<Vector2> {

        }
        public Vector2Event onRawClickEvent;
        public Vector2Event onRawDragEvent;

        public void RawClick(Vector2 clickPosition) {
            onRawClickEvent.Invoke(clickPosition);
        }

        public void RawDrag(Vector2 dragDeltaPosition) {
            onRawDragEvent.Invoke(dragDeltaPosition);
        }

        protected override void AutoBind(GameObject inputSource) {
            base.AutoBind(inputSource);
            inputSource.GetComponent<IInputSource<RawScreenInputReaction>>().BindReaction(this);
        }
    }
}
