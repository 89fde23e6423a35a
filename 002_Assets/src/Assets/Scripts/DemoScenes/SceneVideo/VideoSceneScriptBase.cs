/*
 * Plays a video media scene through a PlaybackControllerBase, overriding the loading hooks of
 * MediaSceneScriptBase. RefreshMediaInfo reads the start position and auto-play flag and checks
 * the path. LoadSceneMedia then loads the player and starts two coroutines: one waits for
 * readiness, seeks and reports errors, and the other sets up or hides the spatial audio follower
 * and mutes or unmutes the player. Loading counts as finished when the base agrees and the player
 * is ready or has failed. LoadSceneFinish_Extra then starts playback and sizes the mesh from the
 * first video texture, or closes the media on error. The player is also the time reference for the
 * interactive processor, and reaching the end of the video ends the scene.
 */
using System.Collections;
using UnityEngine;
using GalvaRio.Network;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.MediaInteractive;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using RenderHeads.Media.AVProVideo;
using GalvaRio.IO;
namespace PanoramaVideoDemo.SceneVideo
{
    public abstract class VideoSceneScriptBase : MediaSceneScriptBase
    {
        [Header("VideoSceneScriptBase")]
        [SerializeField]
        protected PlaybackControllerBase player;
        [SerializeField]
        protected ApplyToMesh meshApplier;
        protected int startPos;
        protected bool autoPlay;
        protected FBSpatialAudioFollowController fbAudioFollower;

        /// <summary>
        /// Returns null when there is no current scene or when it is not a video scene, such as an
        /// image scene.
        /// </summary>
        public static PlaybackControllerBase GetCurrentPlayer()
        {
            if (currentScene != null && currentScene is VideoSceneScriptBase)
            {
                return ((VideoSceneScriptBase)currentScene).player;
            }
            return null;
        }

        #region VideoSceneScriptBase
        protected override bool shouldFilePathWithPrefix
        {
            get
            {
                return false;
            }
        }

        protected string videoPath
        {
            get
            {
                // Streamed media plays from the remote URL and other media from the local file; an
                // empty result is reported in RefreshMediaInfo.
                return isMediaStreaming ? mediaFileUrl : mediaFileLocalPath;
            }
        }

        protected override TimeRef timeRef
        {
            get
            {
                // Interactive elements are timed by the video player's clock.
                return player;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            player.onEndEvent += VideoPlaysToEnd;
        }

        protected override void LoadMediaMesh()
        {
            base.LoadMediaMesh();
            // Runs after the base builds the mesh so that the main renderer exists before it is
            // handed to ApplyToMesh.
            meshApplier.MeshRenderer = meshController.GetMainRenderer();
        }

        protected override void RefreshMediaInfo()
        {
            base.RefreshMediaInfo();
            // In single-scene debug mode, startPos and autoPlay keep whatever values they already
            // hold.
            if (!singleSceneDebug)
            {
                startPos = DataContainer.instance.selectedSceneStartPosition;
                autoPlay = DataContainer.instance.selectedSceneAutoPlay;
            }
            if (usedMedia != null)
            {
                Debug.Log("VideoSceneScriptBase RefreshMediaInfo, video=" + videoPath + "\r\nSeekPos=" + startPos + " loop=" + usedMedia.loop + " autoPlay=" + autoPlay);
            }
            else
            {
                Debug.LogError("VideoSceneScriptBase usedmedia is null?! Nothing will be loaded");
            }
            if (string.IsNullOrEmpty(videoPath))
            {
                // The null-conditional is needed because usedMedia may be null here.
                ErrorCallback(521, GalvaRio.LocalizeReader.GetString("Error_Video_NotPlayable"), "VideoSceneScriptBase media file format wrong! sceneid=" + usedMedia?.id + " path=" + videoPath, string.Empty);
            }
        }

        protected override void RefreshCurrentMedia()
        {
            base.RefreshCurrentMedia();
            if (autoPlay)
            {
                player.Play(startPos);
            }
        }

        protected override void LoadSceneMedia()
        {
            // When usedMedia is null nothing is loaded and loadingCount is never raised.
            if (usedMedia != null)
            {
                player.Load(videoPath, false, usedMedia.loop);
                base.StartCoroutine(LoadMainMedia_Async());
                base.StartCoroutine(CreateTBEAudioObject());
            }
        }

        protected IEnumerator LoadMainMedia_Async()
        {
            loadingCount++;
            // There is no timeout; the wait lasts until the player reports ready or an error.
            yield return new WaitUntil(() => { return player.isPlayReady || player.hasError; });
            if (!player.hasError)
            {
                // Start positions of 5 or below are not sought; for example, 3 plays from the
                // start while 30 seeks to 30.
                if (startPos > 5)
                {
                    player.SeekTo(startPos);
                }
                // Waits again so the player can report ready or error after the seek.
                yield return new WaitUntil(() => { return player.isPlayReady || player.hasError; });
            }
            yield return null;
            // Covers errors from both the initial load and the seek.
            if (player.hasError)
            {
                ErrorCallback(522, GalvaRio.LocalizeReader.GetString("Error_Video_NotPlayable"), "VideoSceneScriptBase Error on player! sceneid=" + usedMedia.id + " media file path=" + videoPath + "\r\n error=" + player.errorMessage, string.Empty);
            }
            yield return null;
            loadingCount--;
        }

        protected override void LoadMediaInteraction_InitManager()
        {
            mediaInteractiveManager.CreateProcessor(MIProcessorType.simpleTimer, timeRef);
        }

        protected IEnumerator CreateTBEAudioObject()
        {
            // The follower is created only for local media with an audio source id; it is reused
            // on later loads and the video player is muted once ready, so sound comes from the
            // follower.
            if (usedMedia.mediaAudioSourceId != 0 && !isMediaStreaming)
            {
                if (fbAudioFollower == null)
                {
                    fbAudioFollower = AppFeatureAsset.CreateObjectInstance<FBSpatialAudioFollowController>(AppConstant.FEATURE_KEY_TBEAUDIO, null, Vector3.zero, string.Empty);
                }
                else
                {
                    fbAudioFollower.gameObject.SetActive(true);
                }
                fbAudioFollower.Initialize(DataContainer.instance.sceneDataManager.GetMediaSourceMainFilePath(usedMedia.mediaAudioSourceId, true, false), player);
                yield return new WaitUntil(() => { return player.isPlayReady; });
                player.SetMute(true);
            }
            else
            {
                // Without spatial audio, any existing follower is hidden and the player's own
                // sound is unmuted once ready.
                if (fbAudioFollower != null)
                {
                    fbAudioFollower.gameObject.SetActive(false);
                }
                yield return new WaitUntil(() => { return player.isPlayReady; });
                player.SetMute(false);
            }
        }

        protected override bool IsLoadFinished()
        {
            // An error also counts as finished, so LoadSceneFinish_Extra can take its error
            // branch.
            return base.IsLoadFinished() && (player.isPlayReady || player.hasError);
        }

        protected void VideoPlaysToEnd()
        {
            OnSceneEnd();
        }

        protected override void LoadSceneFinish_Extra()
        {
            if (!player.hasError)
            {
                Debug.Log("VideoSceneScriptBase.LoadSceneFinish_Extra(): Ready to play video! sceneid=" + usedMedia.id + " duration=" + player.totalDuration + "\r\n filepath=" + videoPath);
                if (autoPlay)
                {
                    player.Play(-1);//do not use seek when play start
                }
                base.StartCoroutine(LoadSceneFinish_ExtraCoroutine());
            }
            else
            {
                // On error the media is closed and any interactive elements are cleared.
                meshController.SetMediaOpen(false);
                if (mediaInteractiveManager != null) { mediaInteractiveManager.ClearMIElements(); }
            }
        }

        protected IEnumerator LoadSceneFinish_ExtraCoroutine()
        {
            yield return null;
            // Without auto-play this waits until playback is started elsewhere, then polls each
            // frame until a video texture exists.
            yield return new WaitUntil(() => { return player.isPlaying; });
            yield return null;
            while (player.GetCurrentTexture() == null)
            {
                yield return null;
            }
            // The mesh is sized from the decoded frame, for example 3840 by 1920.
            meshController.SetMediaMeshParameter(new Vector3(player.GetCurrentTexture().width, player.GetCurrentTexture().height));
        }
        #endregion
    }
}
