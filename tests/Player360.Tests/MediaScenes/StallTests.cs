/*
 * Checks that a streamed video stalls visibly while its data is late. A local TCP server sends the
 * first half of a body and then blocks on a ManualResetEventSlim until the test sets it. Every
 * quality of scene 3's source points at that server, and its hotspots are emptied. The test checks
 * that the player string and the LoadingCircle image stay as they are for half a second, then that
 * after release the player advances and the indicator goes. The event is set again in finally, so
 * a server worker still waiting is let go even when an assertion fails.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Player360Tests
{
    // A streamed video whose bytes come late: the player holds its time and shows the stall indicator until they arrive.
    public class StallTests
    {
        [Fact]
        public void StreamedVideoShowsStallIndicatorUntilBytesArrive()
        {
            // Shared with the server's workers: each blocks on it after the first half of the
            // body, so Set is what sends the rest.
            ManualResetEventSlim rest = new ManualResetEventSlim();
            TcpListener server = SlowVideo(rest);
            try
            {
                // SlowVideo listens on port 0, so the system picks a free port, read back here
                // from LocalEndpoint.
                string url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/media/slow-103.mp4";
                using AppSession s = new AppSession(changeMedia: media =>
                {
                    media["startMedia"] = 3;
                    JObject river = AppSession.Scene(media, 3);
                    river["hotspots"] = new JArray();
                    // Every quality gets the same URL, so whichever quality the app picks, it
                    // streams the delayed file.
                    foreach (JProperty quality in ((JObject)river["source"]).Properties())
                    {
                        quality.Value = url;
                    }
                }).Choose("Stream");
                Assert.True(s.RunUntilScreen("image LoadingCircle"));
                string held = MediaApp.Player(s);
                Assert.StartsWith("player ", held);
                // A condition that never holds just runs the app for 0.5 s, the span over which
                // the player string must not change.
                s.RunUntil(() => false, 0.5f);
                Assert.Equal(held, MediaApp.Player(s));
                Assert.Contains("image LoadingCircle", s.Screen());
                rest.Set();
                // After release the player must reach "player 4." and the indicator must be gone
                // from the dump.
                Assert.True(s.RunUntilScreen("player 4."));
                Assert.DoesNotContain("image LoadingCircle", s.Screen());
            }
            finally
            {
                // Set again here so a worker still blocked is freed before the listener stops.
                rest.Set();
                server.Stop();
            }
        }

        // serves a video whose header comes at once and the rest (as many bytes of picture data again) once released
        private static TcpListener SlowVideo(ManualResetEventSlim release)
        {
            // The body is twice the file's length: the file itself, then as many zero bytes.
            byte[] video = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "media", "video-103.mp4"));
            byte[] body = new byte[2 * video.Length];
            video.CopyTo(body, 0);
            // The 32-bit big-endian value eight bytes before the file's end becomes 8 +
            // video.Length, so an 8-byte box header there spans itself and the appended zeros;
            // e.g. a 1000-byte file gives a 2000-byte body, and a size of 1008 at offset 992.
            BinaryPrimitives.WriteInt32BigEndian(body.AsSpan(video.Length - 8), 8 + video.Length);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accept loop on a background thread; each connection is served on the thread pool, so
            // one blocked worker does not stop new requests. Stopping the listener makes
            // AcceptTcpClient throw, which ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try
                            {
                                using (client)
                                {
                                    NetworkStream stream = client.GetStream();
                                    byte[] buffer = new byte[4096];
                                    // Only the first read is looked at, and only for whether the
                                    // request starts with HEAD.
                                    bool head = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)).StartsWith("HEAD");
                                    // Content-Length announces the whole doubled body, so after
                                    // the first half the client keeps waiting for more.
                                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                                    stream.Write(answer, 0, answer.Length);
                                    if (!head)
                                    {
                                        stream.Write(body, 0, video.Length);
                                        // Blocks until the test calls Set; a HEAD request skips
                                        // the body entirely.
                                        release.Wait();
                                        stream.Write(body, video.Length, body.Length - video.Length);
                                    }
                                }
                            }
                            catch (IOException)
                            {
                                // the app closed the connection
                            }
                        });
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
