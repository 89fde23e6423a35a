/*
 * Checks how the prepare scene handles failures. It covers the server down with and without
 * downloaded data, a failing video test, an answer with success false, and a missing scene file
 * while another still loads. It also covers an unreadable app setting, a malformed API URL and a
 * download without a known size. Failures come from disposing s.app, editing the served media
 * JSON, setting flags on CheckVideoCompatScript as its scene loads, or pointing a file at
 * SlowHost, a local listener that never sends a GET body. Results are read from the screen dump,
 * the codes passed to failure callbacks, and the reports the session collects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.ScenePrepare;
using PanoramaVideoDemo.Service;
using UnityEngine.SceneManagement;
using Xunit;

namespace Player360Tests
{
    // The prepare screen's error paths: the error dialog, the report to /api/device/report, offline mode or quit.
    public class StartupErrorTests
    {
        private static void CloseApp(AppSession s)
        {
            // The trailing newline makes the match end right after the label.
            Assert.True(s.RunUntilScreen("button [Close app]\n"));
            s.Command("click Close app");
            // Up to 5 for hasQuit to become true after the click.
            Assert.True(s.RunUntil(() => s.app.hasQuit, 5));
        }

        [Fact]
        public void ServerDownWithNothingDownloadedShowsErrorAndQuits()
        {
            using AppSession s = new AppSession();
            // Disposed before any download in a fresh data folder, so the test expects the error
            // dialog in 10Prepare.
            s.app.Dispose();
            Assert.True(s.RunUntilScreen("button [Close app]"));
            Assert.Contains("text \"The content could not be loaded from the server.\"", s.Screen());
            Assert.Contains("scene 10Prepare", s.Screen());
            CloseApp(s);
        }

        [Fact]
        public void ServerDownAfterDownloadStartsOffline()
        {
            using AppSession second = new AppSession(AppSession.FirstStart("Download").persistentDataPath);
            second.app.Dispose();
            Assert.True(second.RunUntilScreen("scene 20ImageScene"));
            Assert.True(second.RunUntilScreen("text \"No connection to the server: offline mode.\""));
            Assert.Contains("sphere MediaMesh 64x32", second.Screen());
            Assert.True(DataContainer.instance.offlineMode);
        }

        // The video test fails with every clip (error 401) while the start scene is downloaded: the app starts offline.
        [Fact]
        public void FailedVideoTestAfterDownloadStartsOffline()
        {
            AppSession first = AppSession.FirstStart("Download");
            using AppSession second = new AppSession(first.persistentDataPath, port: first.port);
            // Unity raises sceneLoaded before Start runs, so the flags are on the video test
            // before it begins; maxVideoType raw makes it start from the top quality.
            Action<Scene, LoadSceneMode> failingVideoTest = (scene, mode) =>
            {
                CheckVideoCompatScript videoTest = UnityEngine.Object.FindObjectOfType<CheckVideoCompatScript>();
                if (videoTest != null)
                {
                    TestEngine.Set(videoTest, "forceEditorQuality", false);
                    TestEngine.Set(videoTest, "forceTestFail", true);
                    DataContainer.instance.userSettingData.maxVideoType = MediaSourceQualityType.type_raw;
                }
            };
            SceneManager.sceneLoaded += failingVideoTest;
            try
            {
                Assert.True(second.RunUntilScreen("scene 20ImageScene"));
                Assert.Equal(401, CheckVideoCompatScript.errorCode);
                Assert.True(DataContainer.instance.offlineMode);
            }
            finally
            {
                // sceneLoaded is static, so the hook is removed even when an assertion fails.
                SceneManager.sceneLoaded -= failingVideoTest;
            }
        }

        // success:false is error 100; code 911 (licence expired) is error 120. Both are reported and end the app.
        [Theory]
        [InlineData(500, 100)]
        [InlineData(911, 120)]
        public void ServerAnswerFailureIsReportedAndQuits(int serverCode, int errorCode)
        {
            using AppSession s = new AppSession(changeMedia: media =>
            {
                // Each case sets success false and a server code; the expected app error comes
                // with it, e.g. 911 gives 120.
                media["success"] = false;
                media["code"] = serverCode;
            });
            Assert.True(s.RunUntilScreen("button [Close app]"));
            Assert.Contains("text \"Something went wrong. Please try again later.\"", s.Screen());
            Assert.True(s.RunUntil(() => s.Reports().Contains("\"errorCode\":\"" + errorCode + "\"")));
            CloseApp(s);
        }

        // A scene download with a missing file (404) while another file is still loading: the failure is reported once.
        [Fact]
        public void FailedFileIsReportedOnce()
        {
            TcpListener slowHost = SlowHost();
            using AppSession s = new AppSession(changeMedia: media =>
            {
                // Scene 5 gets a missing raw file and a spatial audio file on SlowHost, so one
                // file fails while another never finishes.
                JObject forest = AppSession.Scene(media, 5);
                forest["source"]["raw"] = "{host}/media/gone-905.png";
                forest["spatialAudioMedia"] = "http://127.0.0.1:" + ((IPEndPoint)slowHost.LocalEndpoint).Port + "/media/slow-906.wav";
            });
            try
            {
                Assert.True(s.RunUntilScreen("button [Download]"));
                SceneDataManagerBase scenes = DataContainer.instance.sceneDataManager;
                bool sized = false;
                int fails = 0, failCode = 0;
                // Sizes first: DownloadScene runs only once the callback has set sized.
                scenes.RetrieveFullFileSize(AppManager.instance, 5, () => sized = true);
                Assert.True(s.RunUntil(() => sized));
                scenes.DownloadScene(5, null, (code, userMsg, techMsg, stackTrace) =>
                {
                    fails++;
                    failCode = code;
                });
                // After the first failure, 60 more steps give a repeated report time to arrive;
                // the count must still be 1.
                Assert.True(s.RunUntil(() => fails > 0));
                s.app.Step(60);
                Assert.Equal(1, fails);
                Assert.Equal(203, failCode);
                // The slow file keeps the scene marked as downloading.
                Assert.True(scenes.IsSceneDownloading(5));
            }
            finally
            {
                slowHost.Stop();
            }
        }

        // An app setting that can't be read: the report of its exception, sent before any app setting is set, doesn't throw.
        [Fact]
        public void UnreadableAppSettingDoesNotStopTheStart()
        {
            string file = Path.Combine(TestEngine.NewFolder("setting"), "AppSetting.json");
            // A JSON object cut off after its first key, which cannot be parsed.
            File.WriteAllText(file, "{ \"apiUrl\": ");
            using AppSession s = new AppSession(appSettingFile: file);
            Assert.True(s.RunUntilScreen("scene 10Prepare"));
        }

        // An API address that is no URL fails once, with error 103, and sends no request.
        [Fact]
        public void MalformedApiUrlFailsOnce()
        {
            using AppSession s = new AppSession();
            Assert.True(s.RunUntilScreen("button [Download]"));
            List<int> fails = new List<int>();
            // Every failure code is collected, so a second failure would show as a second entry.
            APICommunicationService.RetrieveAPIV3Root("no url", null, (code, userMsg, techMsg, stackTrace) => fails.Add(code));
            s.app.Step(30);
            Assert.Equal(new[] { 103 }, fails);
        }

        // A scene download whose size was never had, while the server is down: error 202, and the download ends.
        [Fact]
        public void DownloadWithoutSizeFailsWhileServerIsDown()
        {
            using AppSession s = new AppSession();
            Assert.True(s.RunUntilScreen("button [Download]"));
            // The server goes down after the start screen, before any size was fetched for scene
            // 5.
            s.app.Dispose();
            SceneDataManagerBase scenes = DataContainer.instance.sceneDataManager;
            int failCode = 0;
            scenes.DownloadScene(5, null, (code, userMsg, techMsg, stackTrace) => failCode = code);
            // Both the callback and the end of the downloading state are awaited: the failure must
            // also end the download.
            Assert.True(s.RunUntil(() => failCode != 0 && !scenes.IsSceneDownloading(5)));
            Assert.Equal(202, failCode);
        }

        // answers HEAD with a size, but sends no body for a GET: that download stays unfinished
        private static TcpListener SlowHost()
        {
            // Port 0 lets the system choose; the test reads it from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                // Accepted GET clients stay open, so their downloads stay unfinished until the
                // listener stops; finally closes them.
                List<TcpClient> clients = new List<TcpClient>();
                try
                {
                    while (true)
                    {
                        // Clients are served one at a time on this thread.
                        TcpClient client = listener.AcceptTcpClient();
                        clients.Add(client);
                        NetworkStream stream = client.GetStream();
                        byte[] buffer = new byte[4096];
                        // Only the first read is looked at, and only for whether it starts with
                        // HEAD.
                        bool head = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)).StartsWith("HEAD");
                        // A length of 1000 is announced, but no body ever follows.
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                        if (head)
                        {
                            // HEAD is answered with the header alone and closed, which gives the
                            // size lookup its answer.
                            client.Close();
                        }
                    }
                }
                catch (Exception)
                {
                    // stopped
                }
                finally
                {
                    clients.ForEach(c => c.Close());
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
