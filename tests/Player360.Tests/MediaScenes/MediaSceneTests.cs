/*
 * Drives the app through AppSession and MediaApp to check video playback in the media scenes. A
 * tap toggles between pause and play while a drag does not. A link can start another video at a
 * set time, and losing focus pauses the video. An end action that names the video itself loops it,
 * and the spatial audio decoder follows the video player's state. Each test starts a session from
 * edited media JSON, runs it until the screen dump shows an expected line, then compares player
 * strings from MediaApp.Player taken before and after a command.
 */
using Newtonsoft.Json.Linq;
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
        public void VideoPlaysPausesAndReachesItsEndAction()
        {
            using AppSession s = MediaApp.Start(MediaApp.River);
            // The dot after the id keeps a line such as "player 12." from matching media 1.
            Assert.True(s.RunUntilScreen("player 1."));
            Assert.Contains("sphere MediaMesh 256x128", s.Screen());
            MediaApp.Tap(s);
            // The whole player string is kept, so any change in it across the drag and the wait,
            // state or otherwise, fails the equality below.
            string paused = MediaApp.Player(s);
            Assert.EndsWith("paused", paused);
            s.Command("drag 200 0"); // a drag turns the view, it doesn't toggle play
            s.Command("wait 1");
            Assert.Equal(paused, MediaApp.Player(s));
            MediaApp.Tap(s);
            Assert.EndsWith("playing", MediaApp.Player(s));
            Assert.True(s.RunUntilScreen("scene 31VideoStereoScene"));
            // Reaching the stereo scene is River's end action; the scene it selected must be id 4.
            Assert.Equal(4, DataContainer.instance.selectedSceneId);
        }

        [Fact]
        public void LinkedVideoStartsAtTheLinkStartTime()
        {
            using AppSession s = MediaApp.Start(media =>
            {
                AppSession.Scene(media, 3)["hotspots"][2]["marker"]["autoplay"] = false;
                // The seventh hotspot of scene 1 becomes a link to media 3 at start time 3, which
                // the click on "To the gallery" follows.
                JToken link = AppSession.Scene(media, 1)["hotspots"][6]["attributes"];
                link["targetMediaId"] = 3;
                link["startTime"] = 3;
            });
            Assert.True(s.RunUntilScreen("hotspot mediaLink"));
            s.Command("head 90 0");
            s.Command("click To the gallery");
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing")));
            Assert.StartsWith("player 3.", MediaApp.Player(s));
        }

        [Fact]
        public void VideoPausesWhileTheAppLosesFocus()
        {
            using AppSession s = MediaApp.Start(MediaApp.River);
            Assert.True(s.RunUntilScreen("player 1."));
            // After the focus loss, the 0.2 s wait lets the app react before the player is read;
            // after focus returns, the same wait comes before the playing check.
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
            using AppSession s = MediaApp.Start(media =>
            {
                MediaApp.River(media);
                // With scene 3's end action set to 3, the player is expected to go to 5 and then
                // back to 1 while the active Unity scene stays 30VideoScene.
                AppSession.Scene(media, 3)["endAction"] = 3;
            });
            Assert.True(s.RunUntilScreen("player 5."));
            Assert.True(s.RunUntilScreen("player 1."));
            Assert.EndsWith("playing", MediaApp.Player(s));
            Assert.Equal("30VideoScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SpatialAudioFollowsTheDownloadedVideo()
        {
            using AppSession s = MediaApp.Start(media => media["startMedia"] = 4, "Download");
            // The start media is downloaded first, so this RunUntil gets a limit of 60 instead of
            // the default.
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing"), 60));
            s.Command("wait 0.5");
            FBSpatialAudioFollowController follower = Object.FindObjectOfType<FBSpatialAudioFollowController>();
            Assert.Equal(TBE.PlayState.PLAYING, follower.test_DecoderPlayState);
            // While the decoder plays, the AVPro MediaPlayer itself must be muted; the tap then
            // pauses the decoder too.
            Assert.True(Object.FindObjectOfType<MediaPlayer>().m_Muted);
            MediaApp.Tap(s);
            Assert.Equal(TBE.PlayState.PAUSED, follower.test_DecoderPlayState);
        }
    }
}
