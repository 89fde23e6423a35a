/*
 * Shows a loading indicator while the current player is stalled. Start destroys the element if
 * there is no player; otherwise it hides the indicator and follows the stalled and unstalled
 * events until OnDestroy removes them.
 */
using UnityEngine;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneVideo;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIElementStreamingStallIndicator : DynamicUIElementBase {
        [SerializeField]
        GameObject indicator;

        protected PlaybackControllerBase _player;
        protected PlaybackControllerBase player {
            get {
                if (_player == null) {
                    _player = VideoSceneScriptBase.GetCurrentPlayer();
                }
                return _player;
            }
        }

        void Start() {
            if (player == null) {
                Debug.LogWarning("DynamicUIElementStreamingStallIndicator.Start() video player not found, destroy this!");
                Destroy(gameObject);
                return;
            }

            // Hides the indicator first so it starts off; a stall already under way is not shown
            // until the next stalled event.
            PlaybackUnstalled();
            player.onStalledEvent += PlaybackStalled;
            player.onUnstalledEvent += PlaybackUnstalled;
        }

        private void OnDestroy() {
            if (player != null) {
                player.onStalledEvent -= PlaybackStalled;
                player.onUnstalledEvent -= PlaybackUnstalled;
            }
        }

        void PlaybackUnstalled() {
            indicator.SetActive(false);
        }

        void PlaybackStalled() {
            indicator.SetActive(true);
        }
    }

}
