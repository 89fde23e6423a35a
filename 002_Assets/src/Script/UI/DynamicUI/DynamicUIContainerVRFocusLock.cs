/*
 * While the pointer focuses this UI, it locks the follower's rotation and switches the
 * canvas-group animation on; FocusOff undoes both, and Awake starts it unfocused.
 */
using UnityEngine;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIContainerVRFocusLock : MonoBehaviour {

        [SerializeField]
        FollowCameraUI follower;
        [SerializeField]
        SimpleSwitchAnimationBase canvasGroupAnime;

        void Awake() {
            SetFocus(false);
        }

        public void FocusOn() {
            SetFocus(true);
        }

        public void FocusOff() {
            SetFocus(false);
        }

        protected void SetFocus(bool pointerFocus) {
            follower.SetLockRotate(pointerFocus);
            canvasGroupAnime.Switch(pointerFocus, false);
        }
    }
}
