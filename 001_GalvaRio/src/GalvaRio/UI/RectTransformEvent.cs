/*
 * Forwards each change to this object's RectTransform size to a serialized UnityEvent, passing the
 * RectTransform. The event can also be fired by hand from the component's context menu.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace GalvaRio.UI {
	public class RectTransformEvent : UIBehaviour {
		[System.Serializable]
		public class RectTransformChangedEvent : UnityEvent<RectTransform> {
		}

		[SerializeField]
		RectTransformChangedEvent rectTransformChangedEvent;

		RectTransform rectTransform;

		protected override void Awake () {
			base.Awake();
			rectTransform = GetComponent<RectTransform>();
		}

		protected override void OnRectTransformDimensionsChange () {
			base.OnRectTransformDimensionsChange();
			TriggerTransformEvent();
		}

		[ContextMenu("TriggerEvent")]
		void TriggerTransformEvent () {
			// Covers calls made before Awake has cached the component, such as the context menu in
			// edit mode.
			if (rectTransform == null) {
				rectTransform = GetComponent<RectTransform>();
            }
			if (rectTransformChangedEvent != null && rectTransform != null) {
				rectTransformChangedEvent.Invoke(rectTransform);
			}
        }
	}
}
