using Xunit;

namespace Player360Tests
{
    public class MediaControlTests
    {
        [Fact]
        public void ControlButtonsBuiltFromTheSceneCommands()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(3, "\"autoplay\": true", "\"autoplay\": false"));
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing")));
            string flat = s.Screen();
            Assert.Contains("button [back]\nbutton [forward]\nbutton [home]\nimage CenterImage play", flat);
            Assert.DoesNotContain("button [previous]", flat);
            s.Command("click VR");
            Assert.True(s.RunUntilScreen("button [back]\nbutton [home]\nbutton [pause]\nbutton [forward]"));
            Assert.DoesNotContain("CenterImage", s.Screen());
        }

        [Fact]
        public void CommandWithoutAButtonLeavesTheStreamingSceneWhole()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(3, "\"autoplay\": true", "\"autoplay\": false",
                "\"targetMediaId\": 4, \"playBackPosition\": 0, \"audioVolume\": 100}}", "\"targetMediaId\": 4, \"playBackPosition\": 0, \"audioVolume\": 100}}, {\"type\": \"playContinue\"}"));
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("playing")));
            Assert.Contains("button [back]\nbutton [forward]\nbutton [home]", s.Screen());
        }

        [Fact]
        public void CenterTapStaysLockedWhileAWebLinkIsOpenAfterAReplay()
        {
            using AppSession s = MediaApp.Start(MediaApp.StartAt(4));
            Assert.True(s.RunUntil(() => MediaApp.Player(s).EndsWith("end")));
            MediaApp.Tap(s);
            Assert.True(s.RunUntilScreen("hotspot externalLink \"Canyon info\"\n"));
            s.Command("head -45 0");
            s.Command("click Canyon info");
            Assert.True(s.RunUntilScreen("hotspot externalLink \"Canyon info\" (open)"));
            MediaApp.Tap(s);
            Assert.EndsWith("playing", MediaApp.Player(s));
        }
    }
}
