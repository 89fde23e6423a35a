/*
 * Drives the whole app through an AppSession from MediaApp and reads the screen text. It checks
 * which control buttons a scene builds from its commands, how VR mode lays them out, and what a
 * tap on the view does after a web link has been opened.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Player360Tests
{
    public class MediaControlTests
    {
        // River's commands, and one without a button (playContinue) that must leave the streaming scene whole.
        [Fact]
        public void ControlButtonsBuiltFromTheSceneCommands()
        {
            using AppSession s = MediaApp.Start(media =>
            {
                MediaApp.River(media);
                ((JArray)AppSession.Scene(media, 3)["controls"]).Add(new JObject { ["type"] = "playContinue" });
            });
            // The buttons are read only once the video plays, so the controls have been built by
            // then.
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing")));
            string flat = s.Screen();
            // Being one contiguous substring, this also fixes the order of the buttons and the
            // center image.
            Assert.Contains("button [back]\nbutton [forward]\nbutton [home]\nimage CenterImage play", flat);
            Assert.DoesNotContain("button [previous]", flat);
            s.Command("click VR");
            // After "click VR" the buttons are rearranged, a pause button appears, and the center
            // image is gone.
            Assert.True(s.RunUntilScreen("button [back]\nbutton [home]\nbutton [pause]\nbutton [forward]"));
            Assert.DoesNotContain("CenterImage", s.Screen());
        }

        [Fact]
        public void CenterTapStaysLockedWhileAWebLinkIsOpenAfterAReplay()
        {
            using AppSession s = MediaApp.Start(media => media["startMedia"] = 4);
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("end")));
            MediaApp.Tap(s);
            Assert.True(s.RunUntilScreen("hotspot externalLink \"Canyon info\"\n"));
            s.Command("head -45 0");
            s.Command("click Canyon info");
            // "(open)" on the hotspot line marks the web link as opened.
            Assert.True(s.RunUntilScreen("hotspot externalLink \"Canyon info\" (open)"));
            MediaApp.Tap(s);
            Assert.EndsWith("playing", MediaApp.Player(s));
        }
    }
}
