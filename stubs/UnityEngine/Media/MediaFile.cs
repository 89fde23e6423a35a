// Stand-in helper for Unity's media readers: opens a plain path, a file:// URL or an http(s):// URL and reads an MP4
// header (movie length, and the video track's frame size and frame count); for a streaming player it goes on counting the
// bytes of an http source as they arrive. Shared with the AVPro Video stand-in.
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

[assembly: InternalsVisibleTo("ThirdParty")]

namespace UnityEngine
{
    /// <summary>
    /// Reads only container metadata from the moov box and never a frame, unlike Unity's
    /// VideoPlayer, which decodes and renders the video. It yields the length, the frame size, a
    /// frame count and a rate of frames over track length. With keepReceiving it only counts an
    /// http source's remaining bytes, without using them.
    /// </summary>
    internal sealed class MediaFile
    {
        internal static readonly HttpClient http = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        internal double length;
        internal int width, height;
        internal long frameCount;
        internal float frameRate;
        internal long received, total;

        private double trackLength;
        private int trackWidth, trackHeight;
        private long trackFrames;
        private string handler;
        private bool hasVideo;

        internal static bool IsHttp(string url) => url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        internal static string LocalPath(string url) => url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(url.Substring(7)) : url;

        // Reads the header on a worker thread; done(media, error) runs on the main thread at the next frame. With keepReceiving, an
        // http source's other bytes are then read on that thread, counted in received (of total, its Content-Length).
        internal static void Open(string url, Action<MediaFile, string> done, bool keepReceiving = false)
        {
            int generation = Engine.s_Generation;
            Engine.s_RequestsInFlight++;
            Task.Run(async () =>
            {
                MediaFile media = null;
                string error = null;
                Stream s = null;
                try
                {
                    HttpResponseMessage response = IsHttp(url) ? (await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead)).EnsureSuccessStatusCode() : null;
                    s = response == null ? File.OpenRead(LocalPath(url)) : await response.Content.ReadAsStreamAsync();
                    media = Read(s);
                    if (media == null)
                    {
                        error = "No video track found in " + url;
                    }
                    else if (keepReceiving && response != null)
                    {
                        media.total = response.Content.Headers.ContentLength ?? 0;
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                Engine.RunOnMainThread(() =>
                {
                    Engine.s_RequestsInFlight--;
                    done(media, error);
                }, generation);
                using (s)
                {
                    try
                    {
                        byte[] buffer = new byte[81920];
                        for (int read; media?.total > 0 && (read = s.Read(buffer, 0, buffer.Length)) > 0;)
                        {
                            media.received += read;
                        }
                    }
                    catch (Exception)
                    {
                        // the download broke off: received stays short of total
                    }
                }
            });
        }

        private static MediaFile Read(Stream s)
        {
            byte[] h = new byte[16];
            long offset = 0;
            while (Fill(s, h, 0, 8))
            {
                long size = Int(h, 0, 4);
                int head = 8;
                if (size == 1)
                {
                    if (!Fill(s, h, 8, 8))
                    {
                        break;
                    }
                    size = Int(h, 8, 8);
                    head = 16;
                }
                if (Encoding.ASCII.GetString(h, 4, 4) == "moov")
                {
                    byte[] b = new byte[size - head];
                    if (!Fill(s, b, 0, b.Length))
                    {
                        break;
                    }
                    MediaFile m = new MediaFile();
                    m.received = offset + size;
                    m.Walk(b, 0, b.Length);
                    return m.hasVideo ? m : null;
                }
                if (size < head)
                {
                    break;
                }
                offset += size;
                Skip(s, size - head);
            }
            return null;
        }

        private void Walk(byte[] b, int p, int end)
        {
            while (p + 8 <= end)
            {
                long size = Int(b, p, 4);
                int head = 8;
                if (size == 1)
                {
                    size = Int(b, p + 8, 8);
                    head = 16;
                }
                else if (size == 0)
                {
                    size = end - p;
                }
                if (size < head || p + size > end)
                {
                    return;
                }
                int c = p + head;
                bool v1 = b[c] == 1;
                switch (Encoding.ASCII.GetString(b, p + 4, 4))
                {
                    case "trak":
                        handler = null;
                        Walk(b, c, (int)(p + size));
                        if (handler == "vide" && !hasVideo)
                        {
                            hasVideo = true;
                            width = trackWidth;
                            height = trackHeight;
                            frameCount = trackFrames;
                            frameRate = trackLength > 0 ? (float)(trackFrames / trackLength) : 0f;
                            length = length > 0 ? length : trackLength;
                        }
                        break;
                    case "mdia":
                    case "minf":
                    case "stbl":
                        Walk(b, c, (int)(p + size));
                        break;
                    case "mvhd":
                        length = v1 ? (double)Int(b, c + 24, 8) / Int(b, c + 20, 4) : (double)Int(b, c + 16, 4) / Int(b, c + 12, 4);
                        break;
                    case "mdhd":
                        trackLength = v1 ? (double)Int(b, c + 24, 8) / Int(b, c + 20, 4) : (double)Int(b, c + 16, 4) / Int(b, c + 12, 4);
                        break;
                    case "tkhd":
                        trackWidth = (int)(Int(b, c + (v1 ? 88 : 76), 4) >> 16);
                        trackHeight = (int)(Int(b, c + (v1 ? 92 : 80), 4) >> 16);
                        break;
                    case "hdlr":
                        handler = Encoding.ASCII.GetString(b, c + 8, 4);
                        break;
                    case "stts":
                        trackFrames = 0;
                        for (int i = 0, n = (int)Int(b, c + 4, 4); i < n; i++)
                        {
                            trackFrames += Int(b, c + 8 + 8 * i, 4);
                        }
                        break;
                }
                p += (int)size;
            }
        }

        private static bool Fill(Stream s, byte[] b, int offset, int count)
        {
            while (count > 0)
            {
                int read = s.Read(b, offset, count);
                if (read <= 0)
                {
                    return false;
                }
                offset += read;
                count -= read;
            }
            return true;
        }

        private static void Skip(Stream s, long count)
        {
            if (s.CanSeek)
            {
                s.Seek(count, SeekOrigin.Current);
                return;
            }
            byte[] buffer = new byte[81920];
            while (count > 0)
            {
                int read = s.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                if (read <= 0)
                {
                    return;
                }
                count -= read;
            }
        }

        private static long Int(byte[] b, int offset, int count)
        {
            long v = 0;
            for (int i = 0; i < count; i++)
            {
                v = v << 8 | b[offset + i];
            }
            return v;
        }
    }
}
