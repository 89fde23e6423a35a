/*
 * Abstract base for video playback controllers. It records the load parameters and offers
 * lifecycle events that subclasses raise through the protected On helpers. When registerAppCommand
 * is set, it routes play, pause, toggle and continue commands and app focus changes to Play, Pause
 * and SeekTo. shouldPlaying holds the intended play state, and the toggle and focus handling read
 * it instead of the player's actual state.
 */
using PanoramaVideoDemo.Model;
using System;
using UnityEngine;

namespace PanoramaVideoDemo.Playback
{
    public abstract class PlaybackControllerBase : TimeRef
    {
        public string uri { get; protected set; }

        public bool isLoop { get; protected set; }

        public bool isAutoPlay { get; protected set; }

        public abstract bool isPlaying { get; }

        public abstract bool isEnd { get; }

        public abstract float currentPlayProgress { get; }

        /// <summary>
        /// Names the operations a subclass can queue and run one at a time.
        /// </summary>
        protected enum ActionQueueName
        {
            load,
            play,
            pause,
            seek,
        }

        public event Action onPlayerReadyEvent;
        public event Action onPlayEvent;
        public event Action onPauseEvent;
        public event Action onSeekEvent;
        public event Action onEndEvent;

        public event Action onStalledEvent;
        public event Action onUnstalledEvent;

        /// <summary>
        /// Intended play state, which UnityPlayerController sets in Play and Pause and
        /// SwitchPlayPause flips.
        /// </summary>
        protected bool shouldPlaying;

        [Header("PlaybackControllerBase")]
        [SerializeField] private bool registerAppCommand = true;

        public virtual void Load(string url, bool autoPlay, bool loop)
        {
            uri = url;
            isAutoPlay = autoPlay;
            isLoop = loop;
        }

        public abstract void SeekTo(int position);

        public abstract void SeekToPercent(float percent);

        public virtual void SetStereoContent(bool isStereo, SceneStereoType sType)
        {

        }
        public virtual void SetAudioOutputDevice(string deviceName)
        {

        }

        public abstract void SetAudioVolume(float percent);

        public abstract void SetMute(bool shouldMute);

        public abstract Texture GetCurrentTexture();

        /// <summary>
        /// Listeners get the end event first, and only then does a looping controller start again.
        /// </summary>
        protected virtual void PlayerEnd()
        {
            OnEnd();
            if (isLoop)
            {
                Play();
            }
        }

        /// <summary>
        /// Toggles on the intended state rather than isPlaying, so a Play that is queued but not
        /// yet run is still undone by the next toggle.
        /// </summary>
        public void SwitchPlayPause()
        {
            shouldPlaying = !shouldPlaying;
            if (shouldPlaying)
            {
                Play();
            }
            else
            {
                Pause();
            }
        }

        protected void CommandReceive_PlayPauseSwitch(SceneCommandParameterModel cmdParamModel)
        {
            SwitchPlayPause();
        }

        protected void CommandReceive_Play(SceneCommandParameterModel cmdParamModel)
        {
            Play();
        }

        /// <summary>
        /// Resumes only when playback has not reached the end.
        /// </summary>
        protected void CommandReceive_PlayContinue(SceneCommandParameterModel cmdParamModel)
        {
            if (!isEnd)
            {
                Play();
            }
        }

        protected void CommandReceive_Pause(SceneCommandParameterModel cmdParamModel)
        {
            Pause();
        }

        /// <summary>
        /// Resets the shared state before registering, so subclasses must call base.Awake for the
        /// command overrides and focus handler to be added. The same flag decides removal in
        /// OnDestroy, so registration and removal pair up.
        /// </summary>
        protected virtual void Awake()
        {
            isLoop = false;
            isDataReady = false;
            hasError = false;
            totalDuration = 0;
            if(registerAppCommand)
            {
                AppManager.onAppFocusEvent += VideoFocusChanged;
                CommandExecuter.AddCommandOverride(CommandType.playPause, CommandReceive_PlayPauseSwitch);
                CommandExecuter.AddCommandOverride(CommandType.play, CommandReceive_Play);
                CommandExecuter.AddCommandOverride(CommandType.pause, CommandReceive_Pause);
                CommandExecuter.AddCommandOverride(CommandType.playContinue, CommandReceive_PlayContinue);
            }
        }

        private void OnDestroy()
        {
            if (registerAppCommand)
            {
                AppManager.onAppFocusEvent -= VideoFocusChanged;
                CommandExecuter.RemoveCommandOverride(CommandType.playPause, CommandReceive_PlayPauseSwitch);
                CommandExecuter.RemoveCommandOverride(CommandType.play, CommandReceive_Play);
                CommandExecuter.RemoveCommandOverride(CommandType.pause, CommandReceive_Pause);
                CommandExecuter.RemoveCommandOverride(CommandType.playContinue, CommandReceive_PlayContinue);
            }
            
        }

        protected float wasVideoPosition = 0f;
        protected bool wasVideoPlaying = false;
        /// <summary>
        /// On focus loss, saves the current time in ms and pauses only if playback was intended. On
        /// regain, always seeks back to that time, then resumes if it was playing. Example: losing
        /// focus at 42000 ms while playing pauses, and regaining seeks to 42000 and plays. Pause in
        /// UnityPlayerController clears shouldPlaying, so wasVideoPlaying is what keeps the intent
        /// across the gap.
        /// </summary>
        protected virtual void VideoFocusChanged(bool isFocused)
        {
            if (!isFocused)
            {
                wasVideoPosition = currentTime;
                if (shouldPlaying)
                {
                    wasVideoPlaying = true;
                    Pause();
                }
                else
                {
                    wasVideoPlaying = false;
                }
            }
            else
            {
                SeekTo((int)wasVideoPosition);
                if (wasVideoPlaying)
                {
                    Play();
                }
            }
            Debug.Log("PlaybackControllerBase.VideoFocusChanged(): Call, isFocused=" + isFocused + " wasVideoPlaying=" + wasVideoPlaying);
        }

        /// <summary>
        /// Each helper does nothing when its event has no subscribers.
        /// </summary>
        protected void OnPlayerReady()
        {
            onPlayerReadyEvent?.Invoke();
        }

        protected void OnPlay()
        {
            onPlayEvent?.Invoke();
        }

        protected void OnPause()
        {
            onPauseEvent?.Invoke();
        }

        protected void OnSeek()
        {
            onSeekEvent?.Invoke();
        }

        protected void OnEnd() { 
            onEndEvent?.Invoke();
        }

        protected void OnStalled()
        {
            onStalledEvent?.Invoke();
        }

        protected void OnUnstalled()
        {
            onUnstalledEvent?.Invoke();
        }

    }
}
