/*
 * A center overlay that toggles playback on a raw screen tap and flashes an icon in reply. Start
 * destroys it when no player exists; otherwise it binds its tap reaction to ScreenInputDevice when
 * present and subscribes to play, pause and end, all undone in OnDestroy. The isDoingAnim flag,
 * shared by the tap animation and the play handler, keeps play from hiding the icon mid-flash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GalvaRio.CustomInput;
using GalvaRio;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIElementPlayPauseOverlay : DynamicUIElementBase {

        [SerializeField]
        protected RawScreenInputReaction rawInputReaction;

        [SerializeField]
        Image centerImage;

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
                Debug.LogWarning("DynamicUIElementPlayPauseOverlay.Start() video player not found, destroy this!");
                Destroy(gameObject);
                return;
            }

            rawInputReaction.onRawClickEvent.AddListener(OnRawTouchClick);
            if (ScreenInputDevice.instance!=null) {
                ScreenInputDevice.instance.BindReaction(rawInputReaction);
            }

            player.onPlayEvent += OnStatusToPlay;
            player.onPauseEvent += OnStatusToPause;
            player.onEndEvent += OnStatusToEnd;

            StartCoroutine(InitRefreshDelay());
        }

        private void OnDestroy() {
            rawInputReaction.onRawClickEvent.RemoveListener(OnRawTouchClick);
            if (ScreenInputDevice.instance != null) {
                ScreenInputDevice.instance.UnbindReaction(rawInputReaction);
            }
            if (player != null) {
                player.onPlayEvent -= OnStatusToPlay;
                player.onPauseEvent -= OnStatusToPause;
                player.onEndEvent -= OnStatusToEnd;
            }
        }



        /// <summary>
        /// Taps do nothing while DynamicSceneUIManager.lockCenterAction is set. The flash starts
        /// only if the object is active in the hierarchy, since Unity cannot run coroutines on
        /// inactive objects.
        /// </summary>
        void OnRawTouchClick(Vector2 touchPos) {
            if (!DynamicSceneUIManager.lockCenterAction) {
                CommandExecuter.ExecuteCommand(CommandType.playPause, null);
                if (gameObject.activeInHierarchy)
                    StartCoroutine(AnimationCoroutine());
            }
        }

        /// <summary>
        /// Both the playing state and the remaining ready state go through OnStatusToPlay, which
        /// hides the icon; only a finished video shows it.
        /// </summary>
        IEnumerator InitRefreshDelay() {
            while (!player.isPlayReady) {
                yield return null;
            }

            if (player.isPlaying)
                OnStatusToPlay();
            else if (player.isEnd)
                OnStatusToEnd();
            else//isReady
                OnStatusToPlay();
        }

        void OnStatusToPlay() {
            centerImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.play);
            if (!isDoingAnim)
                SwitchToHide();
        }

        void OnStatusToPause() {
            centerImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.pause);
        }

        /// <summary>
        /// For a looping player the end event changes nothing.
        /// </summary>
        void OnStatusToEnd() {
            if (player.isLoop) return;
            centerImage.sprite = DefaultMediaAssetContainer.GetSprite(CommandType.play);
            SwitchToShow();
        }



        void SwitchToShow() {
            centerImage.color = centerImage.color.SetAlpha(1f);
            centerImage.transform.localScale = Vector3.one;
        }

        void SwitchToHide() {
            centerImage.color = centerImage.color.SetAlpha(0f);
        }

        const float SPEED = 0.1f;
        bool isDoingAnim;
        /// <summary>
        /// Each frame moves alpha 10% of the way to 0 and scale 10% toward 2, regardless of frame
        /// time. Alpha goes 1, 0.9, 0.81 and so on, and drops below 0.1 on the 22nd frame (0.9^22 ≈
        /// 0.098). At that point the scale is about 1.9 and the icon is hidden.
        /// </summary>
        IEnumerator AnimationCoroutine() {
            isDoingAnim = true;
            SwitchToShow();
            while (isDoingAnim) {
                centerImage.color = Color.Lerp(centerImage.color, centerImage.color.SetAlpha(0.0f), SPEED);
                centerImage.transform.localScale = Vector3.Lerp(centerImage.transform.localScale, Vector3.one * 2.0f, SPEED);

                if (centerImage.color.a < 0.1) {
                    isDoingAnim = false;
                    SwitchToHide();
                }
                yield return null;
            }
        }

    }
}
