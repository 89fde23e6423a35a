using System;
using System.IO;
using System.Threading;
using Player360.Host;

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
        // appSettingFile: another app setting than Resources/AppSetting.json (e.g. multi-hub); port: the same server address for a restart.
        public AppSession(string persistentDataPath = null, Action<string> changeData = null, string appSettingFile = null, int port = 0)
        {
            this.port = port > 0 ? port : TestEngine.FreePort();
            this.persistentDataPath = persistentDataPath ?? TestEngine.NewFolder("persistent");
            if (changeData != null)
            {
                dataFolder = TestEngine.NewFolder("data");
                CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), dataFolder);
                changeData(dataFolder);
            }
            app = new App(this.port, this.persistentDataPath, dataFolder, false, appSettingFile);
        }

        public string Screen()
        {
            return app.Screen();
        }

        public string Command(string line)
        {
            return app.Command(line);
        }

        // Runs frames (with a short real pause, so web requests complete) until the condition holds.
        public bool RunUntil(Func<bool> condition, float timeoutSeconds = 20f)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds || app.hasQuit)
                {
                    return condition();
                }
                app.Step();
                Thread.Sleep(2);
            }
            return true;
        }

        public bool RunUntilScreen(string text, float timeoutSeconds = 20f)
        {
            return RunUntil(() => app.Screen().Contains(text), timeoutSeconds);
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
