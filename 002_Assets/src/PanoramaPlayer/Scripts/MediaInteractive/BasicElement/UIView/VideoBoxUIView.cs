/*
 * Plays one video inside a box view using an AVPro MediaPlayer, in two stages. First ResetValue
 * unloads the player and clears the URL, then SetVideoUrl and LoadVideo open the file without
 * starting it, preferring a cached local copy. Later SetPlayVideo(true) starts playback once the
 * player reports it can play. Player events mark when playback has finished and re-enable the
 * close button's graphic after the first frame, which LoadVideo hides.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using GalvaRio;
using GalvaRio.Network;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    public class VideoBoxUIView : BaseBoxUIView
    {
        [Header("VideoBoxUIView")]
        [SerializeField]
        MediaPlayer player = null;
        [SerializeField]
        AudioSource audioSource = null;

        //state
        bool videoLoaded = false;
        string videoUrl;
        /// <summary>
        /// Holds the latest SetPlayVideo request; PlayDelay reads it only after waiting, so a later
        /// false cancels a pending start.
        /// </summary>
        bool shouldVideoPlay;
        /// <summary>
        /// Set by the FinishedPlaying event; cleared on enable, on unload, and when PlayDelay
        /// rewinds to zero.
        /// </summary>
        bool finishedPlaying;

        #region life cycle
        protected override void Awake()
        {
            base.Awake();
            // Registered once in Awake, so finished and first-frame events reach
            // PlayerEventCallback for every later load.
            player.Events.AddListener(PlayerEventCallback);
            videoLoaded = false;
        }

        protected override void OnEnable() 
        {
            base.OnEnable();
            finishedPlaying = false;
        }
        protected override void OnDisable() 
        {
            base.OnDisable();
        }
        #endregion

        #region preload
        //call before view is activated
        public override void ResetValue()
        {
            base.ResetValue();

            //State
            UnloadVideo();
            videoUrl = string.Empty;
        }

        public void SetVideoUrl(string newVideoUrl)
        {
            videoUrl = newVideoUrl;
        }

        public void SetSpatialize(bool enableSpatial)
        {
            audioSource.spatialize = enableSpatial;
        }

        //call to preload the video
        //If multiple calls on the same video, only first call will have effect
        public void LoadVideo()
        {
            player.m_AutoStart = false;
            // Reopening is skipped only when the player can already play and this view has loaded
            // a video; otherwise the file is opened again.
            if (player.Control != null && player.Control.CanPlay() == true)
            {
                if (videoLoaded)
                {
                    return;
                }
            }

            string finalUrl = videoUrl;
            // Uses the cached file path when CacheManager returns a non-empty one, falling back to
            // the original URL.
            if (string.IsNullOrEmpty(CacheManager.GetCachedFilePath(videoUrl, false)) == false)
            {
                finalUrl = CacheManager.GetCachedFilePath(videoUrl, false);
            }

            // The close button's graphic stays hidden until the FirstFrameReady event re-enables
            // it.
            closeButton.targetGraphic.enabled = false;
            player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, finalUrl, false);
            videoLoaded = true;

            // Stopping right after opening keeps the preloaded video from starting; playback waits
            // for SetPlayVideo(true).
            player.Stop();
            Debug.Log("VideoBoxUIView.LoadVideo(): video load called. url=" + finalUrl);
        }

        public void UnloadVideo()
        {
            player.Stop();
            player.CloseVideo();
            videoLoaded = false;
            player.m_VideoPath = string.Empty;

            // Clears every playback flag so the next LoadVideo and SetPlayVideo start from a fresh
            // state.
            shouldVideoPlay = videoLoaded = finishedPlaying = false;
        }
        #endregion

        #region play stage
        public void SetPlayVideo(bool shouldPlay)
        {
            Debug.Log("VideoBoxUIView.SetPlayVideo(): shouldPlay=" + shouldPlay + " videoUrl=" + videoUrl);
            shouldVideoPlay = shouldPlay;
            if (shouldPlay)
            {
                StartCoroutine(PlayDelay());
            }
            else
            {
                // A finished video is not paused but left at its end, so a later PlayDelay can
                // rewind it.
                if(!finishedPlaying) {
                    player.Pause();
                }
            }
        }

        /// <summary>
        /// Waits one frame, then until the player can play, then one more frame before acting. Each
        /// SetPlayVideo(true) call starts its own coroutine.
        /// </summary>
        IEnumerator PlayDelay()
        {
            yield return null;

            yield return new WaitUntil(() =>
                player.Control != null && player.Control.CanPlay()
            );

            yield return null;

            if (shouldVideoPlay)
            {
                //hack for not letting finished video play twice
                if (finishedPlaying)
                {
                    player.Control.Seek(0.0f);
                    finishedPlaying = false;
                }

                player.Play();
            }
        }

        private void PlayerEventCallback(MediaPlayer sourcePlayer, MediaPlayerEvent.EventType eventType, ErrorCode code)
        {
            switch (eventType)
            {
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    finishedPlaying = true;
                    break;
                case MediaPlayerEvent.EventType.FirstFrameReady:
                    //unlock close button
                    closeButton.targetGraphic.enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Does nothing until the player can play. When playback is wanted, gaining focus resumes
        /// the video and losing focus pauses it.
        /// </summary>
        private void AppFocusChanged(bool isFocus)
        {
            if (player == null || player.Control == null || !player.Control.CanPlay())
            {
                return;
            }

            if (shouldVideoPlay)
            {
                if (isFocus)
                {
                    player.Play();
                }
                else
                {
                    player.Pause();
                }
            }
        }
        #endregion
    }
}
