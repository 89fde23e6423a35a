// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip, VideoSource): the player reads the length, frame
// count, frame rate and frame size from the MP4 header of its clip's file or its URL (file or http) and advances its
// time while playing, raising the end and error events; no picture is decoded.
using System;
using System.IO;

namespace UnityEngine.Video
{
    /// <summary>
    /// Prepare opens the path through MediaFile and stamps the call with openTicket, so a result
    /// that arrives after url, clip or Stop has called Unload is dropped. Update then moves time by
    /// Time.deltaTime times playbackSpeed and wraps or stops at the media length.
    /// </summary>
    public enum VideoSource
    {
        VideoClip,
        Url
    }

    public class VideoClip : Object
    {
        public string originalPath { get; private set; }

        public VideoClip(string originalPath)
        {
            this.originalPath = originalPath;
            name = Path.GetFileNameWithoutExtension(originalPath);
        }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler loopPointReached;
        /// <summary>
        /// Never raised in this stub, and skipOnDrop has no effect, since no frames are decoded or
        /// dropped.
        /// </summary>
        public event EventHandler frameDropped;
        public event ErrorEventHandler errorReceived;

        private MediaFile media;
        private int openTicket;
        private bool preparing;
        private bool playWhenPrepared;
        private double currentTime;
        private string currentUrl;
        private VideoClip currentClip;

        public VideoSource source { get; set; }
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public bool isPrepared => media != null;
        public Texture texture { get; private set; }
        public ulong frameCount => media == null ? 0 : (ulong)media.frameCount;
        public float frameRate => media == null ? 0f : media.frameRate;

        public string url
        {
            get { return currentUrl; }
            set { currentUrl = value; source = VideoSource.Url; Unload(); }
        }

        public VideoClip clip
        {
            get { return currentClip; }
            set { currentClip = value; source = VideoSource.VideoClip; Unload(); }
        }

        public double time
        {
            get { return currentTime; }
            set { currentTime = Math.Max(0, media == null ? value : Math.Min(value, media.length)); }
        }

        public long frame
        {
            get { return media == null ? -1 : (long)(currentTime * media.frameRate + 1e-6); }
            set { if (media != null && media.frameRate > 0) time = value / (double)media.frameRate; }
        }

        public void Prepare()
        {
            if (media != null || preparing)
            {
                return;
            }
            string path = source == VideoSource.Url ? currentUrl : (currentClip == null ? null : currentClip.originalPath);
            if (string.IsNullOrEmpty(path))
            {
                errorReceived?.Invoke(this, "VideoPlayer has no " + (source == VideoSource.Url ? "URL" : "clip") + " to play.");
                return;
            }
            preparing = true;
            int ticket = openTicket;
            MediaFile.Open(path, (opened, error) =>
            {
                if (ticket != openTicket || this == null)
                {
                    return;
                }
                preparing = false;
                if (error != null)
                {
                    playWhenPrepared = false;
                    errorReceived?.Invoke(this, error);
                    return;
                }
                media = opened;
                texture = new Texture2D(opened.width, opened.height, TextureFormat.RGBA32, false);
                isPlaying = playWhenPrepared;
            });
        }

        public void Play()
        {
            playWhenPrepared = true;
            if (media == null)
            {
                Prepare();
                return;
            }
            isPlaying = true;
        }

        public void Pause()
        {
            playWhenPrepared = false;
            isPlaying = false;
        }

        public void Stop()
        {
            Unload();
            currentTime = 0;
        }

        /// <summary>
        /// Both direct-audio setters ignore their arguments, and no audio track is played.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }

        public void SetDirectAudioMute(ushort trackIndex, bool mute) { }

        private void Unload()
        {
            openTicket++;
            preparing = false;
            playWhenPrepared = false;
            isPlaying = false;
            media = null;
            texture = null;
        }

        private void Update()
        {
            if (!isPlaying)
            {
                return;
            }
            currentTime += Time.deltaTime * playbackSpeed;
            if (currentTime < media.length)
            {
                return;
            }
            if (isLooping && media.length > 0)
            {
                currentTime %= media.length;
            }
            else
            {
                currentTime = media.length;
                isPlaying = false;
            }
            loopPointReached?.Invoke(this);
        }
    }
}
