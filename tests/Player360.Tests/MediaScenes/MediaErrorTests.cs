/*
 * Checks how the app reports media it cannot show. A broken image and a file that is no video each
 * put a message on screen and send an error report with a code. A standalone UnityPlayerController
 * is also shown to recover after a failed load.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo.Playback;
using UnityEngine;
using Xunit;

namespace Player360Tests
{
    public class MediaErrorTests
    {
        /// <summary>
        /// The (0, 0) case writes three bytes that are no PNG, and the other case writes a real PNG
        /// of 20000x100.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(20000, 100)]
        public void ImageThatCannotBeShownReports510(int width, int height)
        {
            using AppSession s = MediaApp.Start(changeData: folder => File.WriteAllBytes(Path.Combine(folder, "media", "pano-101.png"),
                width > 0 ? TestEngine.Png(width, height) : new byte[] { 1, 2, 3 }));
            Assert.True(s.RunUntilScreen("text \"This image can't be shown.\""));
            // No media sphere may be built for an image that failed.
            Assert.DoesNotContain("sphere MediaMesh", s.Screen());
            // Reports are scanned as JSON text until a report carries error code 510.
            Assert.True(s.RunUntil(() => s.Reports().Contains("\"errorCode\":\"510\"")));
        }

        // a video without hotspots and without the watermark: the scene has no hotspot manager
        [Fact]
        public void VideoThatCannotBePlayedReports522()
        {
            using AppSession s = MediaApp.Start(media =>
            {
                media["startMedia"] = 3;
                media["enableWatermark"] = false;
                AppSession.Scene(media, 3)["hotspots"] = new JArray();
            }, changeData: folder => File.WriteAllText(Path.Combine(folder, "media", "video-103_fhd.mp4"), "not a video"));
            Assert.True(s.RunUntilScreen("text \"This video can't be played.\""));
            // The player's line ends in "s error", which puts the player itself in an error state.
            Assert.Contains("s error", s.Screen());
            Assert.True(s.RunUntil(() => s.Reports().Contains("\"errorCode\":\"522\"")));
            // After one more second, no report with error code 0 may have followed the 522.
            s.Command("wait 1");
            Assert.DoesNotContain("\"errorCode\":\"0\"", s.Reports());
        }

        // The Unity player (no host scene holds it), driven as the video scene drives its player: a load after a failed load still plays.
        [Fact]
        public void UnityPlayerPlaysALoadAfterAFailedLoad()
        {
            TestEngine.Start();
            GameObject owner = new GameObject("Player");
            owner.AddComponent<AudioSource>();
            UnityPlayerController player = owner.AddComponent<UnityPlayerController>();
            // This file does not exist in the test data, so the first load fails.
            player.Load(Path.Combine(AppContext.BaseDirectory, "data", "media", "missing-103.mp4"), true, false);
            Assert.True(TestEngine.RunUntil(() => player.hasError));
            // The same controller instance loads an existing file, and hasError being false shows
            // that the earlier error was cleared.
            player.Load(Path.Combine(AppContext.BaseDirectory, "data", "media", "video-103.mp4"), true, false);
            Assert.True(TestEngine.RunUntil(() => player.isPlaying));
            Assert.False(player.hasError);
        }
    }
}
