/*
 * Adapts an AVPro Video MediaPlayer on the same GameObject to the PlaybackControllerBase
 * interface. Commands such as Load, Play, Pause and seeking go to the player and then call the
 * base class hooks. The player's event callback feeds duration, readiness, end, stall and error
 * state back into inherited fields. shouldPlaying tracks whether playback is intended, separately
 * from whether the player is actually playing, and Update mirrors player state into inspector
 * fields each frame.
 */
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UI;
using RenderHeads.Media.AVProVideo;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PanoramaVideoDemo.Playback
{
    [RequireComponent(typeof(MediaPlayer))]
    public class AVProPlayerController : PlaybackControllerBase
    {
        /// <summary>
        /// Cached on first access through the player property.
        /// </summary>
        private MediaPlayer _player;

        #region processor component

        /// <summary>
        /// Optional stereo helper assigned in the inspector; Start gives it the active camera.
        /// </summary>
        [Header("AVProPlayerController")]
        [SerializeField]
        UpdateStereoMaterial stereoProcessor = null;

        #endregion

        #region getter

        /// <summary>
        /// Lazy lookup; RequireComponent ensures a MediaPlayer exists on this GameObject.
        /// </summary>
        private MediaPlayer player
        {
            get
            {
                if (_player == null)
                {
                    _player = GetComponent<MediaPlayer>();
                }
                return _player;
            }
        }

        /// <summary>
        /// These state getters report false or zero while Control is null.
        /// </summary>
        public override bool isPlaying
        {
            get { return player.Control != null && player.Control.IsPlaying(); }
        }

        public override bool isEnd
        {
            get { return player.Control != null && player.Control.IsFinished(); }
        }
        /// <summary>
        /// Ratio of current time to duration, both in ms: 30000 of 120000 gives 0.25, and a
        /// duration of 0 gives 0 instead of dividing by zero.
        /// </summary>
        public override float currentPlayProgress
        {
            get { return totalDuration == 0 ? 0f : ((float)currentTime / (float)totalDuration); }
        }
        /// <summary>
        /// Also requires isDataReady, which is set by the MetaDataReady event together with the
        /// duration.
        /// </summary>
        public override bool isPlayReady { get { return player.Control != null && player.Control.CanPlay() && isDataReady; } }
        public override int currentTime {
            get
            {
                if (player.Control == null)
                {
                    return 0;
                }
                return (int)player.Control.GetCurrentTimeMs();
            }
        }
        #endregion

        #region debug info
        [Header("AVProPlayerController Debug info")]
        public bool showDebugInfoOnUI = false;
        public bool showShouldPlaying;
        public float showTime;
        public float showTotalTime;
        public bool showIsPlaying;
        public bool showOpened;
        #endregion

        /// <summary>
        /// Returns the producer's first texture, cast to Texture2D.
        /// </summary>
        public override Texture GetCurrentTexture()
        {
            return (Texture2D)player.TextureProducer.GetTexture(0);
        }

        #region Unity events
        protected override void Awake()
        {
            base.Awake();
            // Registered once in Awake, so every player event reaches AVProPlayerListener for this
            // component's lifetime.
            player.Events.AddListener(AVProPlayerListener);
            shouldPlaying = false;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Runs once. SetStereoContent updates the camera again on the helper it finds on the
            // player object.
            if(stereoProcessor != null)
            {
                stereoProcessor._camera = UserRigManager.GetActiveCamera();
            }
        }


        #endregion

        public override void Load(string url, bool autoPlay, bool loop)
        {
            base.Load(url, autoPlay, loop);
            // Opens the url as an absolute path or URL and passes the inherited isAutoPlay and
            // isLoop values, which are read after base.Load has run.
            player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, url, isAutoPlay);
            player.Control.SetLooping(isLoop);
            // shouldPlaying records the intent to play right away, even though the player may
            // still be opening.
            if (autoPlay)
            {
                shouldPlaying = true;
            }
        }

        #region IPlaybackController implementation

        public override void SetStereoContent(bool isStereo, SceneStereoType sType)
        {
            // Mono content clears the packing and returns before base.SetStereoContent is called.
            if (!isStereo)
            {
                player.m_StereoPacking = StereoPacking.None;
                return;
            }
            base.SetStereoContent(isStereo, sType);

            // NOTE: handles stereo pack type
            if (sType == SceneStereoType.topBottom)
            {
                player.m_StereoPacking = StereoPacking.TopBottom;
            }
            else
            {
                // Any stereo type other than topBottom is treated as left-right packing.
                player.m_StereoPacking = StereoPacking.LeftRight;
            }

            // AVProVideo handles stereo texture in 2 ways, see its doc for detail
            UpdateStereoMaterial stereoEffect = player.GetComponent<UpdateStereoMaterial>();
            // method 2: alt using UpdateStereoMaterial
            if (stereoEffect != null)
            {
                Debug.Log("AVProPlayerController.SetStereoContent(): set UpdateStereoMaterial camera to the current one.");
                // The camera is refreshed on every stereo setup, not only in Start.
                stereoEffect._camera = UserRigManager.GetActiveCamera();
            }
        }

        public override void SetAudioOutputDevice(string deviceName)
        {
            // Only the Windows platform options take a device name; on other platforms the call
            // has no effect.
            if (GalvaRio.PlatformSpec.IsWindows())
            {
                player.PlatformOptionsWindows.forceAudioOutputDeviceName = deviceName;
            }
        }
        #endregion

        #region public methods - listener

        /// <summary>
        /// Maps player events onto the base class state and hooks.
        /// </summary>
        void AVProPlayerListener(MediaPlayer mp, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
        {
            switch (eventType)
            {
                case MediaPlayerEvent.EventType.MetaDataReady:
                    Debug.Log("AVProPlayerController.AVProPlayerListener(): MetaDataReady");
                    // Takes the duration in ms at metadata time and marks the data ready for
                    // isPlayReady.
                    totalDuration = (int)player.Info.GetDurationMs();
                    isDataReady = true;
                    break;
                case MediaPlayerEvent.EventType.ReadyToPlay:
                    Debug.Log("AVProPlayerController.AVProPlayerListener(): ReadyToPlay");
                    OnPlayerReady();
                    break;
                case MediaPlayerEvent.EventType.Started:
                    Debug.Log("AVProPlayerController.AVProPlayerListener(): Started");
                    break;
                case MediaPlayerEvent.EventType.FinishedPlaying:
                    Debug.Log("AVProPlayerController.AVProPlayerListener(): FinishedPlaying");
                    OnEnd();
                    // Looping videos keep shouldPlaying true after each pass; otherwise playback
                    // is no longer intended.
                    if (!isLoop)
                    {
                        shouldPlaying = false;
                    }
                    break;
                case MediaPlayerEvent.EventType.Stalled:
                    Debug.Log("AVProPlayerController.AVProPlayerListener(): Stalled");
                    OnStalled();
                    break;
                case MediaPlayerEvent.EventType.Unstalled:
                    Debug.Log("AVProPlayerController.AVProPlayerListener(): Unstalled");
                    OnUnstalled();
                    break;
                case MediaPlayerEvent.EventType.Error:
                    // Errors are recorded in hasError and errorMessage and logged; no other action
                    // is taken here.
                    hasError = true;
                    errorMessage = "AVProPlayerController.AVProPlayerListener(): MediaPlayer Error called. errorCode=" + errorCode;
                    Debug.LogError(errorMessage);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region public methods - ui controls
        /// <summary>
        /// Pauses the player, clears the intent flag, then calls the OnPause hook.
        /// </summary>
        public override void Pause()
        {
            Debug.Log("AVProPlayerController.Pause(): Call");
            {
                player.Pause();
                shouldPlaying = false;
                OnPause();
            }
        }

        public override void Play(int position = -1)
        {
            // A non-negative position in ms seeks first. The default -1 skips seeking, except that
            // a finished video is rewound to 0 so that Play restarts it. For example, Play(5000)
            // starts at 5 s, and Play() after the end starts over.
            if (position >= 0)
            {
                player.Control.Seek(position);
            }
            else if (isEnd)
            {
                player.Control.Seek(0);
            }
            {
                Debug.Log("AVProPlayerController.Play(): Call");
                player.Play();
                shouldPlaying = true;
                OnPlay();
            }
        }

        public override void SeekTo(int position)
        {
            Debug.Log("AVProPlayerController.SeekTo(): Call, target position ms=" + position);
            // Position is in milliseconds.
            player.Control.Seek(position);
            OnSeek();
        }

        public override void SeekToPercent(float percent)
        {
            // percent is a fraction of the duration, matching currentPlayProgress; 0.5 of 120000
            // ms seeks to 60000.
            int pos = (int)(percent * totalDuration);
            SeekTo(pos);
        }

        public override void SetAudioVolume(float percent)
        {
            if (player.Control != null)
            {
                // Takes 0 to 100 and scales it to the player's 0 to 1 range, so 50 gives 0.5.
                player.Control.SetVolume(percent / 100f);
            }
        }

        public override void SetMute(bool shouldMute)
        {
            Debug.Log("AVProPlayerController.SetMute(): Call, should mute=" + shouldMute);
            if (player.Control != null)
            {
                player.Control.MuteAudio(shouldMute);
            }
        }
        #endregion

        /// <summary>
        /// The inspector mirrors update every frame, while the debug list is built only when
        /// showDebugInfoOnUI is on.
        /// </summary>
        protected override void Update()
        {
            showShouldPlaying = shouldPlaying;
            showTime = currentTime;
            // Reads the duration straight from the player, so it can differ from totalDuration
            // before MetaDataReady.
            showTotalTime = player.Info.GetDurationMs();
            showIsPlaying = player.Control.IsPlaying();
            showOpened = player.VideoOpened;

            // debug info
            if (showDebugInfoOnUI)
            {
                List<string> debugMsg = new List<string>();
                debugMsg.Add("showShouldPlaying " + showShouldPlaying);
                debugMsg.Add("showTime " + showTime);
                debugMsg.Add("showTotalTime " + showTotalTime);
                debugMsg.Add("showIsPlaying " + showIsPlaying);
                debugMsg.Add("showOpened " + showOpened);
                debugMsg.Add("isEnd " + isEnd);
                DynamicSceneUIManager.SetDebugText(debugMsg);
            }
        }
    }

}
