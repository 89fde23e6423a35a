using System;
using System.Collections.Generic;
using System.IO;
using NLayer;
using UnityEngine;

namespace PlatformExtra.WindowsUtility
{
    public static class NAudioPlayer
    {
        /// <summary>
        /// Decodes a whole MP3 into memory and wraps it in a non-streamed clip.
        /// </summary>
        public static AudioClip FromMp3Data(byte[] data)
        {
            using (MpegFile mpeg = new MpegFile(new MemoryStream(data)))
            {
                List<float> samples = new List<float>();
                float[] buffer = new float[4096];
                int read;
                while ((read = mpeg.ReadSamples(buffer, 0, buffer.Length)) > 0)
                {
                    // The buffer is reused, so only the first read samples of each pass are
                    // copied.
                    samples.AddRange(new ArraySegment<float>(buffer, 0, read));
                }
                // Samples are interleaved, so the clip length in frames is the sample count over
                // the channels; 88200 stereo samples make 44100 frames.
                AudioClip clip = AudioClip.Create("NAudioPlayerClip", samples.Count / mpeg.Channels, mpeg.Channels, mpeg.SampleRate, false);
                clip.SetData(samples.ToArray(), 0);
                return clip;
            }
        }
    }
}
