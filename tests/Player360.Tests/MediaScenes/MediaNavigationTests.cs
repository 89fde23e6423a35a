/*
 * Checks scene navigation by running the app through AppSession: forward, back, Escape, home,
 * replaying the same scene, reset scenes and the debug refresh. The current scene is read from
 * DataContainer.instance.selectedSceneId, and watch counts from the per-scene JSON that
 * MediaApp.WatchCount reads. The app starts in scene 1. RunUntilScreen waits until the given text
 * appears on the flattened screen.
 */
using PanoramaVideoDemo;
using Xunit;

namespace Player360Tests
{
    public class MediaNavigationTests
    {
        [Fact]
        public void ForwardCommandMovesOnAndBackComesBack()
        {
            using AppSession s = MediaApp.Start();
            Assert.True(s.RunUntilScreen("button [forward]"));
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("scene 21ImageStereoScene"));
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x64"));
            Assert.True(s.RunUntilScreen("button [back]"));
            // Forward from scene 1 leads to scene 2.
            Assert.Equal(2, DataContainer.instance.selectedSceneId);
            s.Command("click back");
            Assert.True(s.RunUntilScreen("scene 20ImageScene"));
            Assert.True(s.RunUntilScreen("button [forward]"));
            Assert.Equal(1, DataContainer.instance.selectedSceneId);
            // Scene 1 was entered twice (at the start and after going back) and scene 2 once, so
            // each entry adds one to a scene's watch count.
            Assert.True(s.RunUntil(() => MediaApp.WatchCount(s, 1) == 2));
            Assert.True(s.RunUntil(() => MediaApp.WatchCount(s, 2) == 1));
        }

        [Fact]
        public void ForwardCommandStartsTheVideoAtItsPlayBackPosition()
        {
            using AppSession s = MediaApp.Start(media =>
            {
                // Scene 1's first control is retargeted to video scene 3 with a start position of
                // 4 seconds. Autoplay is turned off on the side clip.
                AppSession.Scene(media, 1)["controls"][0]["attr"]["targetMediaId"] = 3;
                AppSession.Scene(media, 1)["controls"][0]["attr"]["playBackPosition"] = 4;
                AppSession.Scene(media, 3)["hotspots"][2]["marker"]["autoplay"] = false;
            });
            Assert.True(s.RunUntilScreen("button [forward]"));
            s.Command("click forward");
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing")));
            // "player 4." shows playback began at 4 seconds and not at 0.
            Assert.StartsWith("player 4.", MediaApp.Player(s));
        }

        [Fact]
        public void EscapeGoesBackThenAsksBeforeQuitting()
        {
            using AppSession s = MediaApp.Start();
            Assert.True(s.RunUntilScreen("button [forward]"));
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("button [home]"));
            // Escape from scene 2 returns to scene 1.
            s.Command("key Escape");
            Assert.True(s.RunUntilScreen("button [forward]"));
            Assert.Equal(1, DataContainer.instance.selectedSceneId);
            // Escape in the first scene asks before quitting. Cancel closes the dialog, and the
            // next Escape asks again.
            s.Command("key Escape");
            Assert.True(s.RunUntilScreen("text \"Do you want to quit the app?\""));
            s.Command("click Cancel");
            Assert.True(s.RunUntil(() => !s.Screen().Contains("dialog ")));
            s.Command("key Escape");
            Assert.True(s.RunUntilScreen("button [OK]"));
            s.Command("click OK");
            Assert.True(s.app.hasQuit);
        }

        [Fact]
        public void HomeKeepsTheWayBack()
        {
            using AppSession s = MediaApp.Start();
            Assert.True(s.RunUntilScreen("button [forward]"));
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("button [home]"));
            s.Command("click home");
            Assert.True(s.RunUntilScreen("button [forward]"));
            // Home leads to scene 1, yet Escape then returns to scene 2, so home adds a step to
            // the way back instead of clearing it.
            Assert.Equal(1, DataContainer.instance.selectedSceneId);
            s.Command("key Escape");
            Assert.True(s.RunUntilScreen("button [home]"));
            Assert.Equal(2, DataContainer.instance.selectedSceneId);
        }

        [Fact]
        public void EnteringAResetSceneClearsTheWatchCounts()
        {
            using AppSession s = MediaApp.Start(media => AppSession.Scene(media, 1)["controls"][0]["attr"]["targetMediaId"] = 5);
            Assert.True(s.RunUntilScreen("button [forward]"));
            // The test waits until scene 1 has recorded its entry, so the drop to 0 below comes
            // from entering scene 5.
            Assert.True(s.RunUntil(() => MediaApp.WatchCount(s, 1) == 1));
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("button [home]"));
            Assert.Equal(5, DataContainer.instance.selectedSceneId);
            Assert.True(s.RunUntil(() => MediaApp.WatchCount(s, 1) == 0));
            // The reset also leaves scene 5's own count at 0.
            Assert.True(s.RunUntil(() => MediaApp.WatchCount(s, 5) == 0));
        }

        [Fact]
        public void CommandToTheSameSceneReplaysItInPlace()
        {
            using AppSession s = MediaApp.Start(media =>
            {
                MediaApp.River(media);
                // Control 3 of scene 3 is pointed at scene 3 itself.
                AppSession.Scene(media, 3)["controls"][3]["attr"]["targetMediaId"] = 3;
            });
            // Waiting for "player 2." lets playback pass 2 seconds, so the return to "player 0."
            // below shows a restart.
            Assert.True(s.RunUntilScreen("player 2."));
            MediaSceneScriptBase scene = MediaSceneScriptBase.currentScene;
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("player 0."));
            Assert.EndsWith("playing", MediaApp.Player(s));
            // The same scene instance stays current, so the scene was replayed in place and not
            // reloaded.
            Assert.Same(scene, MediaSceneScriptBase.currentScene);
        }

        [Fact]
        public void DebugRefreshRestartsTheHub()
        {
            using AppSession s = MediaApp.Start(media => media["debug"] = true);
            // The debugRefresh button appears only because the media data sets debug to true.
            Assert.True(s.RunUntilScreen("button [debugRefresh]"));
            s.Command("click debugRefresh");
            Assert.True(s.RunUntilScreen("scene 10Prepare"));
        }
    }
}
