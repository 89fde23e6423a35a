using System;
using System.IO;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.ScenePrepare;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

namespace Player360Tests
{
    // Rules of the prepare screen and its data: API data with optional fields left out, the video test, the debug reload.
    public class PrepareRulesTests
    {
        [Fact]
        public void MediaWithoutHotspotsOrControlsStarts()
        {
            using AppSession s = new AppSession(changeMedia: media =>
            {
                AppSession.Scene(media, 1).Remove("hotspots");
                AppSession.Scene(media, 1).Remove("controls");
            });
            s.Choose("Download");
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x32"));
            Assert.DoesNotContain("button [forward]", s.Screen());
            Assert.Empty(DataContainer.instance.sceneDataManager.GetStartSceneData().mediaInteractions);
        }

        // On a device the video test plays its clips from 4K down: a 4K clip that fails and a 3K clip that plays give 3K, no error.
        [Fact]
        public void VideoTestPassingLowerQualityClearsError()
        {
            using AppSession s = new AppSession();
            Assert.True(s.RunUntilScreen("button [Download]"));
            DataContainer.instance.userSettingData.maxVideoType = MediaSourceQualityType.type_raw;
            GameObject player = new GameObject("TestVideoPlayer");
            GameObject go = new GameObject("VideoTest");
            go.SetActive(false);
            CheckVideoCompatScript videoTest = go.AddComponent<CheckVideoCompatScript>();
            string clip = Path.Combine(AppContext.BaseDirectory, "data", "media", "clip-302.mp4");
            TestEngine.Set(videoTest, "player", player.AddComponent<VideoPlayer>());
            TestEngine.Set(videoTest, "testClips", new[] { new VideoClip("missing-4k.mp4"), new VideoClip(clip), new VideoClip(clip), new VideoClip(clip) });
            TestEngine.Set(videoTest, "forceEditorQuality", false);
            go.SetActive(true);
            Assert.True(s.RunUntil(() => videoTest.videoTestFinished));
            Assert.Equal(0, CheckVideoCompatScript.errorCode);
            Assert.Equal(MediaSourceQualityType.type_3k, DataContainer.instance.userSettingData.maxVideoType);
        }

        // A debug hub (its setting saved by the first start) shows the reload button: one click restarts the prepare scene once.
        [Fact]
        public void DebugReloadRestartsOnce()
        {
            string persistent;
            Action<JObject> debugHub = media => media["debug"] = true;
            using (AppSession first = new AppSession(changeMedia: debugHub))
            {
                Assert.True(first.RunUntilScreen("button [Download]"));
                Assert.True(first.RunUntil(() => File.ReadAllText(Path.Combine(first.persistentDataPath, "HubSetting.json")).Contains("\"debugMode\": true")));
                persistent = first.persistentDataPath;
            }
            using AppSession s = new AppSession(persistent, changeMedia: debugHub);
            Assert.True(s.RunUntilScreen("button [Download]"));
            int loads = 0;
            Action<Scene, LoadSceneMode> counter = (scene, mode) => loads += scene.name == "10Prepare" ? 1 : 0;
            SceneManager.sceneLoaded += counter;
            try
            {
                Assert.Equal("clicked Reload", s.Command("click Reload"));
                s.app.Step(60);
                Assert.Equal(1, loads);
            }
            finally
            {
                SceneManager.sceneLoaded -= counter;
            }
        }
    }
}
