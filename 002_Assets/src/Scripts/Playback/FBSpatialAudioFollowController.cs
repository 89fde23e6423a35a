/*
 * Keeps a spatial audio decoder in step with a video playback controller. Initialize opens the
 * audio file and, when given a controller, puts the decoder on the controller's clock and forwards
 * the controller's play, pause, end and seek events to it. A coroutine then starts playback and
 * syncs once. Each LateUpdate corrects drift and turns the listener with the camera. OnDestroy
 * removes the handlers, stops the decoder and resets the listener rotation.
 */
using GalvaRio;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.Playback
{
    public class FBSpatialAudioFollowController : MonoBehaviour
    {
        /// <summary>
        /// Update_Sync ignores drift under 80 ms and corrects drift of 80 to 699 ms at most once
        /// every 5 s. Drift of 700 ms or more is corrected on every frame until it falls back.
        /// </summary>
        private const float syncInterval = 5f;
        private const int minDeltaDiff = 80;
        private const int maxDeltaDiff = 700;

        [SerializeField] protected TBE.SpatDecoderFile fbSpatialPlayer;

        private string filePath;

        private PlaybackControllerBase originPlayer;

        private float lastSync = 0f;

        /// <summary>
        /// Added to the video time when the offset is used, so a video time of 10000 ms syncs the
        /// decoder to 10280 ms.
        /// </summary>
        private int externalSyncTimeOffset = 280;
        /// <summary>
        /// Only the seek handler reads this field. LateUpdate asks PlatformSpec each frame instead,
        /// and the first sync passes false.
        /// </summary>
        private bool useOffset = Application.platform == RuntimePlatform.Android;

        [Header("Test")]
        public bool showDebugTextUI = false;
        public TBE.PlayState test_DecoderPlayState;
        public int test_VideoPlayTimeMs;
        public int test_PlaytimeMS;
        public int test_SyncTimeOffset;
        public float test_lastSync;

        void Awake()
        {
            lastSync = 0;
        }

        /// <summary>
        /// The open result is only logged, so a failed open still goes on to the delayed play. Each
        /// call adds another set of event handlers, while OnDestroy removes one set.
        /// </summary>
        public void Initialize(string tbeFilePath, PlaybackControllerBase externalTimer)
        {
            originPlayer = externalTimer;
            filePath = tbeFilePath;
            bool openRes = fbSpatialPlayer.open(filePath, TBE.ChannelMap.TBE_8_2);
            Debug.Log("FBSpatialAudioFollowController.Initialize() open file status=" + openRes + "\r\n filepath=" + filePath);
            if (originPlayer != null)
            {
                fbSpatialPlayer.syncMode = TBE.SyncMode.EXTERNAL;
                originPlayer.onPlayEvent += OriginPlayer_onPlayEvent;
                originPlayer.onPauseEvent += OriginPlayer_onPauseEvent;
                originPlayer.onEndEvent += OriginPlayer_onEndEvent;
                originPlayer.onSeekEvent += OriginPlayer_onSeekEvent;
            }
            else
            {
                fbSpatialPlayer.syncMode = TBE.SyncMode.INTERNAL;
            }
            StartCoroutine(Play_Delay());
        }

        int GetOriginalPlayerTimeMs(bool useOffset)
        {
            if (useOffset)
            {
                return originPlayer.currentTime + externalSyncTimeOffset;
            }
            return originPlayer.currentTime;
        }

        private void OriginPlayer_onSeekEvent()
        {
            fbSpatialPlayer.seekToMs(GetOriginalPlayerTimeMs(useOffset));
        }

        private void OriginPlayer_onEndEvent()
        {
            fbSpatialPlayer.stop();
        }

        private void OriginPlayer_onPauseEvent()
        {
            fbSpatialPlayer.pause();
        }

        private void OriginPlayer_onPlayEvent()
        {
            fbSpatialPlayer.play();
        }


        /// <summary>
        /// Starts the decoder two frames after Initialize, then waits until it reports PLAYING. If
        /// it never does, the coroutine stays suspended and the first sync never runs.
        /// </summary>
        IEnumerator Play_Delay()
        {
            yield return null;
            yield return null;
            fbSpatialPlayer.play();
            yield return null;
            yield return new WaitUntil(() => { return fbSpatialPlayer.getPlayState() == TBE.PlayState.PLAYING; });
            yield return null;
            // Still bound by Update_Sync's thresholds. Within 5 s of level load lastSync is still
            // 0, so only drift of 700 ms or more is corrected here.
            Update_Sync(false);
        }

        void EventCallback(TBE.Event e)
        {
            Debug.Log("FBSpatialAudioFollowController.EventCallback, event=" + e);
        }

        void Start()
        {
            fbSpatialPlayer.events.newEvent += EventCallback;
        }

        void LateUpdate()
        {
            // LateUpdate comes after every Update of the frame, so the video controller has
            // already processed this frame's actions when drift is measured.
            Update_Sync(PlatformSpec.IsAndroid());
            Update_Rotation();
            Update_TestValue();
        }

        void Update_Sync(bool useOffset)
        {
            // Without a controller the drift is 0 and the method returns at once. Example: a video
            // time of 10000 ms plus the 280 ms offset gives 10280; with the decoder at 10100, the
            // drift is 180 ms.
            float deltaDiff = originPlayer == null ? 0f : Mathf.Abs(GetOriginalPlayerTimeMs(useOffset) - (int)fbSpatialPlayer.getElapsedTimeInMs());
            if (deltaDiff < minDeltaDiff)
            {
                return;
            }
            if (Time.timeSinceLevelLoad - lastSync < syncInterval && deltaDiff < maxDeltaDiff)
            {
                return;
            }
            // lastSync only moves when the clock is actually pushed, so a decoder that is not
            // playing is retried on later frames.
            if (originPlayer != null && fbSpatialPlayer.getPlayState() == TBE.PlayState.PLAYING)
            {
                fbSpatialPlayer.setExternalClockInMs(GetOriginalPlayerTimeMs(useOffset));
                lastSync = Time.timeSinceLevelLoad;
            }
        }

        void Update_Rotation()
        {
            if (originPlayer != null && fbSpatialPlayer.getPlayState() == TBE.PlayState.PLAYING)
            {
                Quaternion cameraQua = UserRigManager.GetActiveCameraQuaternion();
                // The quaternion is copied component by component into the engine's own type.
                TBE.TBQuat newQuat = new TBE.TBQuat(cameraQua.x, cameraQua.y, cameraQua.z, cameraQua.w);
                TBE.Singleton<TBE.AudioEngineManager>.Instance.nativeEngine.setListenerRotation(newQuat);
            }
        }
        
        void Update_TestValue()
        {
            if (originPlayer != null)
            {
                test_VideoPlayTimeMs = originPlayer.currentTime;
            }
            test_DecoderPlayState = fbSpatialPlayer.getPlayState();
            test_PlaytimeMS = (int)fbSpatialPlayer.getElapsedTimeInMs();
            test_SyncTimeOffset = externalSyncTimeOffset;
            test_lastSync = lastSync;
            if(showDebugTextUI)
            {
                List<string> debugStrs = new List<string>();
                debugStrs.Add("test_VideoPlayTimeMs:" + test_VideoPlayTimeMs);
                debugStrs.Add("test_PlaytimeMS" + test_PlaytimeMS);
                debugStrs.Add("test_lastSync:" + test_lastSync);
                DynamicSceneUIManager.SetDebugText(debugStrs);
            }
        }

        /// <summary>
        /// Handlers are only removed when a controller was set, matching how Initialize added them.
        /// </summary>
        private void OnDestroy()
        {
            if (originPlayer != null)
            {
                originPlayer.onPlayEvent -= OriginPlayer_onPlayEvent;
                originPlayer.onPauseEvent -= OriginPlayer_onPauseEvent;
                originPlayer.onEndEvent -= OriginPlayer_onEndEvent;
                originPlayer.onSeekEvent -= OriginPlayer_onSeekEvent;
            }
            if(fbSpatialPlayer != null)
            {
                fbSpatialPlayer.stop();
            }
            if (TBE.Singleton<TBE.AudioEngineManager>.Instance != null && TBE.Singleton<TBE.AudioEngineManager>.Instance.nativeEngine != null)
            {
                TBE.Singleton<TBE.AudioEngineManager>.Instance.nativeEngine.setListenerRotation(new TBE.TBQuat());
            }
        }
    }
}
