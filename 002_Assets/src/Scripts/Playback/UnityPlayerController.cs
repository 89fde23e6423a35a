/*
 * Drives a Unity VideoPlayer through a queue. Load, Play, Pause and the seek methods only enqueue
 * an action, and each Update starts the front action as a coroutine when none is running. Every
 * coroutine sets isDoingAction until it ends, so actions run one at a time in call order and
 * isPlayReady stays false meanwhile. A player error sets hasError, which halts the queue until the
 * next Load. Time, progress and end are derived from frame numbers and the frame rate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace PanoramaVideoDemo.Playback
{
    [RequireComponent(typeof(VideoPlayer))]
    public class UnityPlayerController : PlaybackControllerBase
    {
        private VideoPlayer player;
        private AudioSource playerAudio;

        public float showTime;
        public float showFrame;
        public float showTotalFrame;
        public bool showIsPlaying;
        public bool showPrepared;

        public override bool isPlaying { get { return player.isPlaying; } }

        /// <summary>
        /// Counts the last two frames as the end, so with 300 frames, frame 298 already reports
        /// true. Before the player is ready it returns false.
        /// </summary>
        public override bool isEnd { get { 
                if (!isPlayReady)
                {
                    return false;
                }
                return player.frame + 2 >= (long)player.frameCount; 
            } }

        public override bool isPlayReady
        {
            get
            {
                return player.isPrepared && isDataReady && !isDoingAction;
            }
        }

        public override float currentPlayProgress
        {
            get
            {
                // Frame 150 of 300 gives 0.5.
                return 1f * player.frame / player.frameCount;
            }
        }

        public override int currentTime
        {
            get
            {
                // Frame 150 at 30 fps gives 5000 ms.
                return (int)(player.frame / player.frameRate * 1000);
            }
        }

        Queue<ActionQueueName> actionQueue;

        bool isDoingAction;

        int seekPosition;

        protected override void Awake()
        {
            // Runs first so the shared state is reset and the commands are registered before the
            // player is wired up.
            base.Awake();
            actionQueue = new Queue<ActionQueueName>();
            player = GetComponent<VideoPlayer>();
            playerAudio = player.GetComponent<AudioSource>();
            player.loopPointReached += PlayerEndEvent;
            player.errorReceived += PlayerError;
            player.skipOnDrop = false;
            shouldPlaying = false;
            isDoingAction = false;
        }

        private void PlayerError(VideoPlayer source, string message)
        {
            hasError = true;
        }

        public override Texture GetCurrentTexture()
        {
            return player.texture;
        }
        /// <summary>
        /// Clearing hasError lets UpdateAction resume after an earlier failure.
        /// </summary>
        public override void Load(string url, bool autoPlay, bool loop)
        {
            base.Load(url, autoPlay, loop);
            hasError = false;
            actionQueue.Enqueue(ActionQueueName.load);
        }

        /// <summary>
        /// A position of 0 or more queues a seek ahead of the play. shouldPlaying changes at once,
        /// before the queued action runs, so a pending seek already sees the new intent.
        /// </summary>
        public override void Play(int position = -1)
        {
            if (position >= 0)
            {
                SeekTo(position);
            }
            actionQueue.Enqueue(ActionQueueName.play);
            shouldPlaying = true;
        }
        public override void Pause()
        {
            actionQueue.Enqueue(ActionQueueName.pause);
            shouldPlaying = false;
        }

        /// <summary>
        /// Only the latest position is kept, so two seeks queued before either runs both go to the
        /// last one.
        /// </summary>
        public override void SeekTo(int position)
        {
            seekPosition = position;
            actionQueue.Enqueue(ActionQueueName.seek);
        }


        /// <summary>
        /// percent is a fraction of the duration, so 0.5 of 10000 ms seeks to 5000. Before loading
        /// finishes, totalDuration is 0 and the call is ignored.
        /// </summary>
        public override void SeekToPercent(float percent)
        {
            if (totalDuration == 0)
            {
                return;
            }
            seekPosition = (int)(percent * totalDuration);

            actionQueue.Enqueue(ActionQueueName.seek);
        }

        public override void SetMute(bool shouldMute)
        {
            player.SetDirectAudioMute(0, shouldMute);
            playerAudio.mute = shouldMute;
        }

        /// <summary>
        /// Maps 0 to 100 onto 0 to 1 for both audio outputs, so 50 becomes 0.5.
        /// </summary>
        public override void SetAudioVolume(float percent)
        {
            player.SetDirectAudioVolume(0, percent / 100);
            playerAudio.volume = percent / 100;
        }

        IEnumerator LoadAction()
        {
            isDoingAction = true;
            yield return null;
            playerAudio.enabled = false;
            yield return null;
            player.url = uri;
            yield return null;
            player.isLooping = isLoop;
            yield return null;

            player.Prepare();
            while (!player.isPrepared && !hasError)
            {
                yield return null;
            }
            // On error the action ends without marking the data ready or raising the ready event.
            if (hasError)
            {
                isDoingAction = false;
                yield break;
            }
            yield return null;
            // 300 frames at 30 fps gives 10000 ms.
            totalDuration = (int)(player.frameCount * 1f / player.frameRate * 1000);
            yield return null;
            isDataReady = true;
            playerAudio.enabled = true;
            OnPlayerReady();
            yield return null;
            if (isAutoPlay)
            {
                // Play only enqueues, so the play runs after this action clears isDoingAction.
                Play();
            }
            isDoingAction = false;
        }

        IEnumerator PlayAction()
        {
            isDoingAction = true;
            yield return null;
            player.Play();
            player.playbackSpeed = 1; //强制恢复速度  为的是防止其他api设置过之后 导致倍速问题
            OnPlay();
            yield return null;
            isDoingAction = false;
        }

        IEnumerator PauseAction()
        {
            isDoingAction = true;
            yield return null;
            player.Pause();
            OnPause();
            yield return null;
            isDoingAction = false;
        }

        IEnumerator SeekToAction()
        {
            isDoingAction = true;
            // Audio is off and the player runs while the frame is moved, so the target frame can
            // be reached before pausing.
            playerAudio.enabled = false;
            yield return null;
            player.Play();
            yield return null;

            // Maps ms to a frame through the duration and clamps to the last frame. In a
            // 300-frame, 30 fps video, 5000 ms is frame 150, and any position past the end becomes
            // frame 299.
            long targetFrame = System.Math.Min((long)(1f * seekPosition / (player.frameCount * 1f / player.frameRate * 1000) * player.frameCount), (long)player.frameCount - 1);

            player.frame = targetFrame;

            while (player.frame < targetFrame)
            {
                yield return null;
            }
            player.Pause();
            yield return null;
            if (shouldPlaying)
            {
                player.Play();
            }
            playerAudio.enabled = true;
            // The seek event lets followers such as FBSpatialAudioFollowController move to the new
            // time.
            OnSeek();
            isDoingAction = false;
        }

        void PlayerEndEvent(VideoPlayer vp)
        {
            Debug.LogWarning("UnityPlayerController PlayerEnd() called.");
            PlayerEnd();
        }

        /// <summary>
        /// Acts only for a non-looping player, where it clears the intent and raises the end event.
        /// A looping player restarts on its own, so the base restart is not used.
        /// </summary>
        protected override void PlayerEnd()
        {
            if (!player.isLooping)
            {
                shouldPlaying = false;
                OnEnd();
            }
        }

        protected override void Update()
        {
            UpdateAction();
            showTime = (float)player.time;
            showFrame = player.frame;
            showTotalFrame = player.frameCount;
            showIsPlaying = player.isPlaying;
            showPrepared = player.isPrepared;
        }

        /// <summary>
        /// At most one action starts per frame. The front item is removed right after its coroutine
        /// starts, and the coroutine has already set isDoingAction before its first yield, so the
        /// next frame waits for it.
        /// </summary>
        void UpdateAction()
        {
            if (isDoingAction || hasError)
            {
                return;
            }

            if (actionQueue.Count > 0)
            {
                switch (actionQueue.Peek())
                {
                    case ActionQueueName.load:
                        StartCoroutine(LoadAction());
                        break;
                    case ActionQueueName.play:
                        StartCoroutine(PlayAction());
                        break;
                    case ActionQueueName.pause:
                        StartCoroutine(PauseAction());
                        break;
                    case ActionQueueName.seek:
                        StartCoroutine(SeekToAction());
                        break;
                    default:
                        break;
                }
                actionQueue.Dequeue();
            }
        }
    }
}
