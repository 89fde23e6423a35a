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
        [Fact]
        public void DownloadChosenReachesStartScene()
        {
            using AppSession s = new AppSession(changeMedia: media => media["loadingStory"] = JArray.Parse("[{'pos': 1, 'text': '[percent]% loaded, [mb] of [targetmb]', 'duration': 3000, 'next': -1}]"));
            Assert.True(s.RunUntilScreen("text \"Download size: 1 MB\""));
            s.Choose("Download");
            Assert.True(s.RunUntilScreen("text \"100% loaded, 1 MB of 1 MB\""));
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x32"));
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
            s.Choose("Stream");
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x32"));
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
                first.Choose("Download");
                Assert.True(first.RunUntilScreen("sphere MediaMesh 64x32"));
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
