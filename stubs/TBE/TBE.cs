// Stand-in for the Facebook 360 Spatial Workstation audio SDK (namespace TBE): a SpatDecoderFile opens a .tbe file
// and advances its play time while playing (its own clock, or the external clock it is given); the audio engine
// takes the listener rotation and drops it. No sound is made.
using System;
using System.IO;
using UnityEngine;

namespace TBE
{
    public enum ChannelMap
    {
        TBE_8_2
    }

    public enum SyncMode
    {
        INTERNAL,
        EXTERNAL
    }

    public enum PlayState
    {
        STOPPED,
        PLAYING,
        PAUSED,
        INVALID
    }

    public enum Event
    {
        DECODER_INIT,
        INVALID
    }

    public struct TBQuat
    {
        public float x, y, z, w;

        public TBQuat(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public class AudioEngine
    {
        public void setListenerRotation(TBQuat rotation) { }
    }

    public class AudioEngineManager : Singleton<AudioEngineManager>
    {
        public AudioEngine nativeEngine { get; private set; } = new AudioEngine();
    }

    public class DecoderEvents
    {
        public event Action<Event> newEvent;

        internal void Raise(Event e) => newEvent?.Invoke(e);
    }

    public class SpatDecoderFile : MonoBehaviour
    {
        private PlayState state = PlayState.INVALID;
        private double elapsedMs;

        public SyncMode syncMode { get; set; }
        public DecoderEvents events { get; private set; } = new DecoderEvents();

        public bool open(string path, ChannelMap channelMap)
        {
            elapsedMs = 0;
            state = File.Exists(path) ? PlayState.STOPPED : PlayState.INVALID;
            events.Raise(state == PlayState.STOPPED ? Event.DECODER_INIT : Event.INVALID);
            return state == PlayState.STOPPED;
        }

        public void play()
        {
            if (state != PlayState.INVALID)
            {
                state = PlayState.PLAYING;
            }
        }

        public void pause()
        {
            if (state == PlayState.PLAYING)
            {
                state = PlayState.PAUSED;
            }
        }

        public void stop()
        {
            if (state != PlayState.INVALID)
            {
                state = PlayState.STOPPED;
                elapsedMs = 0;
            }
        }

        public void seekToMs(int ms) => elapsedMs = ms;

        public void setExternalClockInMs(int ms) => elapsedMs = ms;

        public PlayState getPlayState() => state;

        public float getElapsedTimeInMs() => (float)elapsedMs;

        private void Update()
        {
            if (state == PlayState.PLAYING)
            {
                elapsedMs += Time.deltaTime * 1000.0;
            }
        }
    }
}
