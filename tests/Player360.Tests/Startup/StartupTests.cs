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
            AppSession first = AppSession.FirstStart("Download");
            string[] cached = Directory.GetFiles(Path.Combine(first.persistentDataPath, "ROCK_CACHE"));
            DateTime[] written = cached.Select(File.GetLastWriteTimeUtc).ToArray();

            using AppSession second = new AppSession(first.persistentDataPath, port: first.port);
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

        // The server drops a scene: the scenes it links stay (Canyon 4 links the Lobby, Gallery and River), and so do the sources
        // that the other scenes share with it (Forest 5, here with no links, shares the Lobby's marker icon).
        [Theory]
        [InlineData(4)]
        [InlineData(5)]
        public void SceneDroppedByTheServerLeavesTheOtherScenesWhole(int dropped)
        {
            Action<JObject> unlinkedForest = media => AppSession.Scene(media, 5).Remove("controls");
            AppSession first = AppSession.FirstStart("Stream", unlinkedForest);

            using AppSession second = new AppSession(first.persistentDataPath, port: first.port, changeMedia: media =>
            {
                unlinkedForest(media);
                AppSession.Scene(media, dropped).Remove();
            });
            second.Choose("Stream");
            Assert.True(second.RunUntilScreen("sphere MediaMesh 64x32"));
            SceneDataManagerBase scenes = DataContainer.instance.sceneDataManager;
            Assert.Null(scenes.GetSceneData(dropped));
            foreach (int id in new[] { 1, 2, 3, 4, 5 }.Where(id => id != dropped))
            {
                Assert.True(scenes.GetSceneData(id).requiredResources.All(source => scenes.GetMediaSourceMainUrl(source) != string.Empty), "scene " + id);
            }
        }
    }
}
