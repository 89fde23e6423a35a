using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Player360.Host;
using Xunit;

namespace Player360Tests
{
    // The whole app as the README's start runs it (host scenes, assets, content server), in-process.
    public sealed class AppSession : IDisposable
    {
        public readonly App app;
        public readonly string persistentDataPath;
        public readonly string dataFolder;
        public readonly int port;

        // persistentDataPath: reuse a folder for a restart; data: a copy of the sample data the test may change first;
        // appSettingFile: another app setting than Resources/AppSetting.json (e.g. multi-hub); port: the same server address for a restart;
        // changeMedia: an edit of the copied media.json (its root object).
        public AppSession(string persistentDataPath = null, Action<string> changeData = null, string appSettingFile = null, int port = 0, Action<JObject> changeMedia = null)
        {
            this.port = port > 0 ? port : TestEngine.FreePort();
            this.persistentDataPath = persistentDataPath ?? TestEngine.NewFolder("persistent");
            if (changeData != null || changeMedia != null)
            {
                dataFolder = TestEngine.NewFolder("data");
                CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), dataFolder);
                changeData?.Invoke(dataFolder);
                if (changeMedia != null)
                {
                    string file = Path.Combine(dataFolder, "media.json");
                    JObject media = JObject.Parse(File.ReadAllText(file));
                    changeMedia(media);
                    File.WriteAllText(file, media.ToString());
                }
            }
            app = new App(this.port, this.persistentDataPath, dataFolder, false, appSettingFile);
        }

        // a media item of media.json by its id
        public static JObject Scene(JObject media, int id)
        {
            return (JObject)media["media"].First(m => (int)m["id"] == id);
        }

        // A start that took the prepare dialog's choice and reached the start scene, then ended: its saved data and port serve a restart.
        public static AppSession FirstStart(string choice, Action<JObject> changeMedia = null)
        {
            using (AppSession first = new AppSession(changeMedia: changeMedia).Choose(choice))
            {
                Assert.True(first.RunUntilScreen("sphere MediaMesh 64x32"));
                return first;
            }
        }

        public string Screen()
        {
            return app.Screen().Replace("\r\n", "\n");
        }

        // Answers the prepare screen's dialog with "Download" or "Stream": one click once the button shows.
        public AppSession Choose(string answer)
        {
            Assert.True(RunUntilScreen("button [" + answer + "]\n", 60));
            Assert.Equal("clicked " + answer, Command("click " + answer));
            return this;
        }

        // the error reports the app sent to the content server
        public string Reports()
        {
            string file = Path.Combine(persistentDataPath, "ContentServerReports.log");
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        public string Command(string line)
        {
            return app.Command(line);
        }

        // Runs frames until the condition holds or the app quits; the timeout is in the app's own time (see TestEngine.RunUntil).
        public bool RunUntil(Func<bool> condition, float timeoutSeconds = 20f)
        {
            return TestEngine.RunUntil(() => app.hasQuit || condition(), timeoutSeconds) && condition();
        }

        public bool RunUntilScreen(string text, float timeoutSeconds = 20f)
        {
            return RunUntil(() => Screen().Contains(text), timeoutSeconds);
        }

        public void Dispose()
        {
            app.Dispose();
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
