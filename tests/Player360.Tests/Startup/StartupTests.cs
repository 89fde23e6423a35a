using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Model;
using Xunit;

namespace Player360Tests
{
    // The start-up path as the host runs it: splash, prepare screen, API data, download or stream, the start scene.
    public class StartupTests
    {
        // Changes a media item of the content server's data (0: the start scene Lobby; -1: the root).
        internal static void EditMedia(string dataFolder, Action<JObject> edit, int index = 0)
        {
            string file = Path.Combine(dataFolder, "media.json");
            JObject root = JObject.Parse(File.ReadAllText(file));
            edit(index < 0 ? root : (JObject)root["media"][index]);
            File.WriteAllText(file, root.ToString());
        }

        // Answers the prepare screen's dialog (once it shows the size) with "Download" or "Stream"; the start scene shows.
        internal static void Choose(AppSession s, string answer = "Download")
        {
            Assert.True(s.RunUntil(() =>
            {
                string screen = s.Screen();
                return screen.Contains("text \"Download size: 1 MB\"") && screen.Contains("button [" + answer + "]" + Environment.NewLine);
            }));
            Assert.Equal("clicked " + answer, s.Command("click " + answer));
            Assert.True(s.RunUntilScreen("scene 20ImageScene"));
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x32"));
        }

        [Fact]
        public void DownloadChosenReachesStartScene()
        {
            using AppSession s = new AppSession();
            Choose(s);
            SceneDataModel start = DataContainer.instance.sceneDataManager.GetStartSceneData();
            Assert.Equal("Lobby", start.name);
            Assert.True(start.userDownloaded);
            Assert.True(DataContainer.instance.sceneDataManager.IsScenePlayable(start));
            Assert.False(DataContainer.instance.selectedSceneStreaming);
            Assert.True(File.Exists(Path.Combine(s.persistentDataPath, "SceneData", "Scene_1_True.json")));
        }

        [Fact]
        public void StreamChosenReachesStartSceneWithoutDownload()
        {
            using AppSession s = new AppSession();
            Choose(s, "Stream");
            SceneDataModel start = DataContainer.instance.sceneDataManager.GetStartSceneData();
            Assert.True(DataContainer.instance.selectedSceneStreaming);
            Assert.False(start.userDownloaded);
            Assert.False(DataContainer.instance.sceneDataManager.IsScenePlayable(start));
        }

        [Fact]
        public void RestartFindsStartSceneDownloaded()
        {
            string persistent;
            int port;
            using (AppSession first = new AppSession())
            {
                Choose(first);
                persistent = first.persistentDataPath;
                port = first.port;
            }
            string[] cached = Directory.GetFiles(Path.Combine(persistent, "ROCK_CACHE"));
            DateTime[] written = cached.Select(File.GetLastWriteTimeUtc).ToArray();

            using AppSession second = new AppSession(persistent, port: port);
            bool dialogShown = false;
            Assert.True(second.RunUntil(() =>
            {
                string screen = second.Screen();
                dialogShown |= screen.Contains("DownloadDialog");
                return screen.Contains("scene 20ImageScene");
            }));
            Assert.False(dialogShown);
            Assert.False(DataContainer.instance.offlineMode);
            Assert.Equal(written, cached.Select(File.GetLastWriteTimeUtc).ToArray());
        }
    }
}
