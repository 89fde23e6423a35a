// Stand-in for Unity's audio (AudioClip, AudioSource, AudioType, FFTWindow): a clip knows its length from the WAV or
// MP3 header (and its samples when given PCM data), a source advances its time while playing; no sound is made.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Downloaded bytes reach AudioClip.FromFile, which counts samples from WAV chunks or by
    /// walking MPEG frames. AudioSource.Update then moves the play position by Time.deltaTime once
    /// any PlayDelayed delay has run out, and loops or stops at the clip's end.
    /// </summary>
    public enum AudioType
    {
        MPEG = 13,
        OGGVORBIS = 14,
        WAV = 20
    }

    public enum FFTWindow
    {
        Rectangular
    }

    public class AudioClip : Object
    {
        private static readonly int[] mp3Rates = { 44100, 48000, 32000 };
        private static readonly int[] mp3KbpsV1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] mp3KbpsV2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };

        internal float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>
        /// The stream flag is ignored, so a clip made here always holds its samples in memory,
        /// unlike a streamed clip in Unity.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        // The clip a downloaded file makes, from its WAV or MP3 (MPEG layer III) header; null when it is neither.
        internal static AudioClip FromFile(string name, byte[] d)
        {
            AudioClip clip = new AudioClip { name = name };
            if (d.Length > 12 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F')
            {
                int bits = 16;
                for (int p = 12; p + 8 <= d.Length; p += 8 + (BitConverter.ToInt32(d, p + 4) + 1 & ~1))
                {
                    int size = Math.Min(BitConverter.ToInt32(d, p + 4), d.Length - p - 8);
                    if (d[p] == 'f' && d[p + 1] == 'm' && d[p + 2] == 't')
                    {
                        clip.channels = BitConverter.ToInt16(d, p + 10);
                        clip.frequency = BitConverter.ToInt32(d, p + 12);
                        bits = BitConverter.ToInt16(d, p + 22);
                    }
                    else if (d[p] == 'd' && d[p + 1] == 'a' && d[p + 2] == 't' && d[p + 3] == 'a' && clip.channels > 0)
                    {
                        clip.samples = size / (clip.channels * bits / 8);
                        if (bits == 16)
                        {
                            clip.data = new float[clip.samples * clip.channels];
                            for (int i = 0; i < clip.data.Length; i++)
                            {
                                clip.data[i] = BitConverter.ToInt16(d, p + 8 + 2 * i) / 32768f;
                            }
                        }
                        return clip;
                    }
                }
                return null;
            }
            int pos = d.Length > 10 && d[0] == 'I' && d[1] == 'D' && d[2] == '3' ? 10 + ((d[6] & 0x7F) << 21 | (d[7] & 0x7F) << 14 | (d[8] & 0x7F) << 7 | d[9] & 0x7F) : 0;
            while (pos + 4 <= d.Length)
            {
                int version = d[pos + 1] >> 3 & 3, bitrate = d[pos + 2] >> 4, rate = d[pos + 2] >> 2 & 3;
                if (d[pos] != 0xFF || (d[pos + 1] & 0xE6) != 0xE2 || version == 1 || bitrate == 0 || bitrate == 15 || rate == 3)
                {
                    pos++;
                    continue;
                }
                int frequency = mp3Rates[rate] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                int frameSamples = version == 3 ? 1152 : 576;
                clip.frequency = frequency;
                clip.channels = (d[pos + 3] >> 6) == 3 ? 1 : 2;
                clip.samples += frameSamples;
                pos += frameSamples / 8 * (version == 3 ? mp3KbpsV1[bitrate] : mp3KbpsV2[bitrate]) * 1000 / frequency + (d[pos + 2] >> 1 & 1);
            }
            return clip.samples > 0 ? clip : null;
        }
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float delay;
        private bool oneShot;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>
        /// Any value is kept here, even above 1 or below 0, where Unity clamps volume to the range
        /// 0 to 1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool spatialize { get; set; }
        public float time { get; set; }
        public bool isPlaying => playing && clip != null;

        public void PlayDelayed(float delay)
        {
            playing = clip != null;
            this.delay = delay;
            time = 0f;
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
        }

        // A plain DFT of the samples at the play position (zeros when the clip holds no samples).
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // The window argument is ignored, which matches a rectangular window, and any array
            // length is accepted, whereas Unity requires a power of two between 64 and 8192.
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || mute || clip.data == null || clip.samples == 0)
            {
                return;
            }
            int n = samples.Length * 2, start = (int)(time * clip.frequency), ch = Math.Min(channel, clip.channels - 1);
            for (int k = 0; k < samples.Length; k++)
            {
                double re = 0, im = 0;
                for (int i = 0; i < n; i++)
                {
                    double v = clip.data[(start + i) % clip.samples * clip.channels + ch], a = 2 * Math.PI * k * i / n;
                    re += v * Math.Cos(a);
                    im -= v * Math.Sin(a);
                }
                samples[k] = (float)(Math.Sqrt(re * re + im * im) / n) * volume;
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.oneShot = true;
            source.PlayDelayed(0f);
        }

        private void Update()
        {
            if (playing)
            {
                float step = Time.deltaTime;
                if (delay > 0f)
                {
                    delay -= step;
                    step = Math.Max(0f, -delay);
                }
                time += step;
                if (clip == null || time >= clip.length)
                {
                    if (loop && clip != null && clip.length > 0f)
                    {
                        time %= clip.length;
                        return;
                    }
                    Stop();
                }
            }
            if (oneShot && !playing)
            {
                Destroy(gameObject);
            }
        }

        private void OnDisable() => Stop();
    }
}
