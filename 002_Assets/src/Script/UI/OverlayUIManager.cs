/*
 * Keeps one persistent overlay holding the VR toggle button and an edge raycast blocker. The first
 * instance survives scene loads and listens for stereo mode changes; any later copy destroys
 * itself in Awake. Start removes the button and turns off blocking when VR cannot be toggled, or
 * on small mobile screens when the feature switch disables VR view there. Otherwise the button
 * calls SwitchVRView, and it is hidden while stereo mode is on.
 */
using UnityEngine;
using UnityEngine.UI;
using GalvaRio;
using GalvaRio.CustomInput;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.UI {
    public class OverlayUIManager : MonoBehaviour, IStereoModeChangedListener {
        private static OverlayUIManager instance;

        [SerializeField]
        Button switchVRButton;

        [SerializeField]
        CanvasGroup edgeRayBlocker;

        void Awake() {
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this) {
                Destroy(gameObject);
                return;
            }
            VRSystemService.AddStereoModeChangeListener(this);
        }

        void Start() {
            if (!VRSystemService.isVRTogglable) {
                Destroy(switchVRButton.gameObject);
                SwitchBlocker(false);
                return;
            }

            if (PlatformSpec.IsMobilePlatform()) {
                // Either dimension at or below its limit counts: 1280x720 and a portrait 1080x1920
                // both qualify, while 1920x1080 does not.
                if (Screen.height <= 720
            || Screen.width <= 1280) {
                    if (AppFeatureOption.FEATURE_SWITCH_DISABLE_VRVIEW_ON_LOWPHONE) {
                        Destroy(switchVRButton.gameObject);
                        SwitchBlocker(false);
                        DataContainer.instance.AddUserMessage(LocalizeReader.GetString("UserMessage_VRModeDisabled"));
                        return;
                    }
                }
            }
            
            switchVRButton.onClick.AddListener(SwitchVRView);
        }

        void SwitchVRView() {
            VRSystemService.SwitchVRView();
        }

        /// <summary>
        /// Does nothing until an instance has run Awake.
        /// </summary>
        public static void SwitchBlocker(bool enableBlocker) {
            if (instance == null) return;
            instance.edgeRayBlocker.blocksRaycasts = enableBlocker;
        }

        public void OnStereoModeChanged(bool shouldEnable) {
            switchVRButton.gameObject.SetActive(!shouldEnable);
        }

    }
}
