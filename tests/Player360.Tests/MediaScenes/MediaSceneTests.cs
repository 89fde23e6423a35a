using PanoramaVideoDemo;
using PanoramaVideoDemo.Playback;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;

namespace Player360Tests
{
    public class MediaSceneTests
    {
        [Fact]
        public void ImagesShownWithTheirSize()
        {
            using AppSession s = MediaApp.Start();
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x32"));
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("scene 21ImageStereoScene"));
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x64"));
        }

        [Fact]
        public void VideoPlaysPausesAndReachesItsEndAction()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(3, "\"autoplay\": true", "\"autoplay\": false"));
            Assert.True(s.RunUntilScreen("player 1."));
            Assert.Contains("sphere MediaMesh 256x128", s.Screen());
            MediaApp.Tap(s);
            string paused = MediaApp.Player(s);
            Assert.EndsWith("paused", paused);
            s.Command("wait 1");
            Assert.Equal(paused, MediaApp.Player(s));
            MediaApp.Tap(s);
            Assert.EndsWith("playing", MediaApp.Player(s));
            Assert.True(s.RunUntilScreen("scene 31VideoStereoScene"));
            Assert.Equal(4, DataContainer.instance.selectedSceneId);
        }

        [Fact]
        public void LinkedVideoStartsAtTheLinkStartTime()
        {
            using AppSession s = MediaApp.Start(MediaApp.Media("\"attributes\": {\"targetMediaId\": 2, \"startTime\": 0}",
                "\"attributes\": {\"targetMediaId\": 3, \"startTime\": 3}", "\"autoplay\": true", "\"autoplay\": false"));
            Assert.True(s.RunUntilScreen("hotspot mediaLink"));
            s.Command("head 90 0");
            s.Command("click To the gallery");
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing")));
            Assert.StartsWith("player 3.", MediaApp.Player(s));
        }

        [Fact]
        public void VideoPausesWhileTheAppLosesFocus()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(3, "\"autoplay\": true", "\"autoplay\": false"));
            Assert.True(s.RunUntilScreen("player 1."));
            UnityEngine.Host.SetFocus(false);
            s.Command("wait 0.2");
            string paused = MediaApp.Player(s);
            Assert.EndsWith("paused", paused);
            s.Command("wait 1");
            Assert.Equal(paused, MediaApp.Player(s));
            UnityEngine.Host.SetFocus(true);
            s.Command("wait 0.2");
            Assert.EndsWith("playing", MediaApp.Player(s));
        }

        [Fact]
        public void VideoWhoseEndActionIsItselfLoops()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(3, "\"autoplay\": true", "\"autoplay\": false", "\"endAction\": 4", "\"endAction\": 3"));
            Assert.True(s.RunUntilScreen("player 5."));
            Assert.True(s.RunUntilScreen("player 1."));
            Assert.EndsWith("playing", MediaApp.Player(s));
            Assert.Equal("30VideoScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SpatialAudioFollowsTheDownloadedVideo()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(4), "Download");
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing"), 60));
            s.Command("wait 0.5");
            FBSpatialAudioFollowController follower = Object.FindObjectOfType<FBSpatialAudioFollowController>();
            Assert.Equal(TBE.PlayState.PLAYING, follower.test_DecoderPlayState);
            Assert.True(Object.FindObjectOfType<MediaPlayer>().m_Muted);
            MediaApp.Tap(s);
            Assert.Equal(TBE.PlayState.PAUSED, follower.test_DecoderPlayState);
        }
    }
}
