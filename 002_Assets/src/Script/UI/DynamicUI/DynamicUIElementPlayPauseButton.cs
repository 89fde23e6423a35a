/*
 * A play/pause toggle bound to the scene's current player. It destroys itself in Start when no
 * player exists; otherwise it subscribes to the play, pause and end events and removes them in
 * OnDestroy. Each event swaps the icon to the action a click would perform, so a playing video
 * shows the pause sprite. A click only issues the playPause command, and the icon changes when the
 * player raises its event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIElementPlayPauseButton : DynamicUIElementBase {

        [SerializeField]
        Image buttonImage;
        [SerializeField]
        Button actionButton;

        protected PlaybackControllerBase _player;
        /// <summary>
        /// Looks up the player on first use and caches it once found; while none exists, every
        /// access asks again.
        /// </summary>
        protected PlaybackControllerBase player {
            get {
                if (_player == null) {
                    _player = VideoSceneScriptBase.GetCurrentPlayer();
                }
                return _player;
            }
        }
        

        protected override void Awake() {
            base.Awake();
            actionButton.onClick.AddListener(ExecuteEvent);
        }

        void Start() {
            if (player == null) {
                Debug.LogWarning("DynamicUIElementPlayPauseButton.Start() video player not found, destroy this!");
                Destroy(gameObject);
                return;
            }

            player.onPlayEvent += OnStatusToPlay;
            player.onPauseEvent += OnStatusToPause;
            player.onEndEvent += OnStatusToEnd;

            // Events raised before subscription are missed, so the icon is also set from the
            // player's state once it is ready.
            StartCoroutine(RefreshDelay());
        }

        private void OnDestroy() {
            if (player != null) {
                player.onPlayEvent -= OnStatusToPlay;
                player.onPauseEvent -= OnStatusToPause;
                player.onEndEvent -= OnStatusToEnd;
            }
        }

        
        public override void SetInitialValue(string newKey, object newParam) {
            base.SetInitialValue(newKey, newParam);

            buttonImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.playPause);
        }

        /// <summary>
        /// Waits for isPlayReady and then one more frame before choosing the icon: playing gives
        /// pause, while ended or any other state gives play.
        /// </summary>
        IEnumerator RefreshDelay() {
            while (!player.isPlayReady) {
                yield return null;
            }

            yield return null;

            if (player.isPlaying)
                OnStatusToPlay();
            else if (player.isEnd)
                OnStatusToEnd();
            else
                OnStatusToPause();
        }


        protected void ExecuteEvent() {
            CommandExecuter.ExecuteCommand(CommandType.playPause, null);
        }

        protected void OnStatusToPlay() {
            buttonImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.pause);
        }

        protected void OnStatusToPause() {
            buttonImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.play);
        }

        protected void OnStatusToEnd() {
            buttonImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.play);
        }
    }

}
