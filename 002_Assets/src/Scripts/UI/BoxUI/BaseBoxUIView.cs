/*
 * Abstract base for box-shaped UI panels that have a close button and a sizable RectTransform.
 * Awake wires the close button to raise CloseRequestEvent, so subclasses that override Awake must
 * call base.Awake. ResetValue drops every subscriber.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement {
	public abstract class BaseBoxUIView : MonoBehaviour {

		[Header("BaseBoxUIView")]
		[SerializeField] protected Button closeButton;
		[SerializeField] protected RectTransform boxRectTransform;

		public event System.Action CloseRequestEvent;

		protected virtual void Awake() {
			closeButton.onClick.AddListener(OnCloseRequestTriggered);
		}

		protected virtual void Start() {

		}

		protected virtual void OnEnable() {

		}

		protected virtual void OnDisable() {

		}

		public virtual void ResetValue() {
			CloseRequestEvent = null;
		}

		public virtual void SetBoxSize(int sizeX) {
			// Integer division truncates, so a width of 100 gives a height of 900 / 16 = 56.
			SetBoxSize(sizeX, sizeX * 9 / 16);//fixed to 16:9 ratio for default size
		}

		public virtual void SetBoxSize(int sizeX, int sizeY) {
			// A missing boxRectTransform turns sizing into a no-op.
			if(boxRectTransform != null) {
				boxRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeX);
				boxRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeY);
			}
		}

		public void SetShowCloseButton(bool shouldShowClose) {
			closeButton.gameObject.SetActive(shouldShowClose);
		}

		public void SetCloseButtonColor(Color newColor) {
			closeButton.targetGraphic.color = newColor;
		}

		protected void OnCloseRequestTriggered() {
			// The null check avoids an exception when nothing is subscribed.
			if(CloseRequestEvent != null) {
				CloseRequestEvent();
			}
		}
	}
}
