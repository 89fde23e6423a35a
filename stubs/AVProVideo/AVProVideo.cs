// Stand-in for AVPro Video 1.x (RenderHeads.Media.AVProVideo): the MediaPlayer opens a file or URL (at Start the path
// its scene set), reads the length and frame size from its MP4 header (the VideoPlayer stand-in's reader),
// advances its time while playing (held, with Stalled then Unstalled, while an http source's bytes received lag behind
// the time played) and raises its events;
// ApplyToMesh puts the player's texture on a mesh, UpdateStereoMaterial and Helper set the stereo material's camera
// values and keywords. No picture is decoded.
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum StereoPacking
    {
        None,
        TopBottom,
        LeftRight
    }

    public enum StereoEye
    {
        Both,
        Left,
        Right
    }

    public enum ErrorCode
    {
        None = 0,
        LoadFailed = 100
    }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Error,
            Stalled,
            Unstalled
        }
    }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsPlaying();
        bool IsFinished();
        float GetCurrentTimeMs();
        void Seek(float timeMs);
        void SetLooping(bool looping);
        void SetVolume(float volume);
        void MuteAudio(bool mute);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public interface IMediaProducer
    {
        Texture GetTexture(int index = 0);
        bool RequiresVerticalFlip();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo, IMediaProducer
    {
        public enum FileLocation
        {
            AbsolutePathOrURL
        }

        public class OptionsWindows
        {
            public string forceAudioOutputDeviceName = string.Empty;
        }

        public string m_VideoPath;
        public bool m_AutoStart = true;
        public bool m_Loop;
        public float m_Volume = 1f;
        public bool m_Muted;
        public StereoPacking m_StereoPacking;

        private MediaPlayerEvent events;
        private OptionsWindows optionsWindows;
        private MediaFile media;
        private Texture2D texture;
        private int openTicket;
        private double time;
        private bool playing;
        private bool finished;
        private bool started;
        private bool stalled;

        public IMediaControl Control => this;
        public IMediaInfo Info => this;
        public IMediaProducer TextureProducer => this;
        public MediaPlayerEvent Events => events ?? (events = new MediaPlayerEvent());
        public OptionsWindows PlatformOptionsWindows => optionsWindows ?? (optionsWindows = new OptionsWindows());
        public bool VideoOpened => media != null;

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            CloseVideo();
            m_VideoPath = path;
            m_AutoStart = autoPlay;
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            int ticket = openTicket;
            MediaFile.Open(path, (opened, error) =>
            {
                if (ticket != openTicket || this == null)
                {
                    return;
                }
                if (error != null)
                {
                    Debug.LogError("[AVProVideo] Error: Loading failed. " + error);
                    Events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                    return;
                }
                media = opened;
                texture = new Texture2D(opened.width, opened.height, TextureFormat.RGBA32, false) { name = Path.GetFileNameWithoutExtension(path) };
                Events.Invoke(this, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                Events.Invoke(this, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                Events.Invoke(this, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                if (m_AutoStart)
                {
                    Play();
                }
            }, true);
            return true;
        }

        private void Start()
        {
            if (openTicket == 0 && !string.IsNullOrEmpty(m_VideoPath)) // the scene's path, when nothing was opened yet
            {
                OpenVideoFromFile(FileLocation.AbsolutePathOrURL, m_VideoPath, m_AutoStart);
            }
        }

        public void CloseVideo()
        {
            openTicket++;
            media = null;
            texture = null;
            time = 0;
            playing = finished = started = stalled = false;
        }

        public void Play()
        {
            if (media == null)
            {
                m_AutoStart = true;
                return;
            }
            playing = true;
            if (!started)
            {
                started = true;
                Events.Invoke(this, MediaPlayerEvent.EventType.Started, ErrorCode.None);
            }
        }

        public void Pause() => playing = false;

        public void Stop()
        {
            m_AutoStart = false;
            playing = false;
        }

        bool IMediaControl.CanPlay() { return media != null; }
        bool IMediaControl.IsPlaying() { return playing; }
        bool IMediaControl.IsFinished() { return finished; }
        float IMediaControl.GetCurrentTimeMs() { return (float)(time * 1000); }
        void IMediaControl.SetLooping(bool looping) { m_Loop = looping; }
        /// <summary>
        /// SetVolume and MuteAudio only record the values here, as no sound is produced; AVPro
        /// applies them to the playing audio.
        /// </summary>
        void IMediaControl.SetVolume(float volume) { m_Volume = volume; }
        void IMediaControl.MuteAudio(bool mute) { m_Muted = mute; }
        float IMediaInfo.GetDurationMs() { return media == null ? 0f : (float)(media.length * 1000); }
        Texture IMediaProducer.GetTexture(int index) { return texture; }
        bool IMediaProducer.RequiresVerticalFlip() { return false; }

        void IMediaControl.Seek(float timeMs)
        {
            if (media != null)
            {
                time = Mathf.Clamp(timeMs / 1000f, 0f, (float)media.length);
                finished = false;
            }
        }

        private void Update()
        {
            if (!playing)
            {
                return;
            }
            if (stalled != (media.received < media.total && (double)media.received / media.total < time / media.length))
            {
                stalled = !stalled;
                Events.Invoke(this, stalled ? MediaPlayerEvent.EventType.Stalled : MediaPlayerEvent.EventType.Unstalled, ErrorCode.None);
            }
            if (stalled)
            {
                return;
            }
            time += Time.deltaTime;
            if (time < media.length)
            {
                return;
            }
            if (m_Loop && media.length > 0)
            {
                time %= media.length;
                return;
            }
            time = media.length;
            playing = false;
            finished = true;
            Events.Invoke(this, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
        }
    }

    public class ApplyToMesh : MonoBehaviour
    {
        [SerializeField] private MediaPlayer _media = null;
        [SerializeField] private Renderer _mesh = null;

        public Renderer MeshRenderer
        {
            set { _mesh = value; }
        }

        private void Update()
        {
            Texture texture = _media == null ? null : _media.TextureProducer.GetTexture();
            if (_mesh != null && texture != null && _mesh.material.mainTexture != texture)
            {
                _mesh.material.mainTexture = texture;
            }
        }
    }

    public class UpdateStereoMaterial : MonoBehaviour
    {
        public Camera _camera;
        public MeshRenderer _renderer;

        private static int cameraPositionId;
        private static int viewMatrixId;

        private void LateUpdate()
        {
            if (_camera == null || _renderer == null)
            {
                return;
            }
            if (cameraPositionId == 0)
            {
                cameraPositionId = Shader.PropertyToID("_cameraPosition");
                viewMatrixId = Shader.PropertyToID("_ViewMatrix");
            }
            _renderer.material.SetVector(cameraPositionId, _camera.transform.position);
            _renderer.material.SetMatrix(viewMatrixId, _camera.worldToCameraMatrix.transpose);
        }
    }

    public static class Helper
    {
        public static void SetupStereoMaterial(Material material, StereoPacking packing, bool displayDebugTinting)
        {
            SetKeyword(material, "MONOSCOPIC", packing == StereoPacking.None);
            SetKeyword(material, "STEREO_TOP_BOTTOM", packing == StereoPacking.TopBottom);
            SetKeyword(material, "STEREO_LEFT_RIGHT", packing == StereoPacking.LeftRight);
            SetKeyword(material, "STEREO_DEBUG", displayDebugTinting);
        }

        public static void SetupStereoEyeModeMaterial(Material material, StereoEye mode)
        {
            SetKeyword(material, "FORCEEYE_NONE", mode == StereoEye.Both);
            SetKeyword(material, "FORCEEYE_LEFT", mode == StereoEye.Left);
            SetKeyword(material, "FORCEEYE_RIGHT", mode == StereoEye.Right);
        }

        private static void SetKeyword(Material material, string keyword, bool enabled)
        {
            if (enabled)
            {
                material.EnableKeyword(keyword);
            }
            else
            {
                material.DisableKeyword(keyword);
            }
        }
    }
}
