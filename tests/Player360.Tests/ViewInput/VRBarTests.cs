using Xunit;

namespace Player360Tests
{
    // The VR view's control bar (DynamicSceneUIManager's VR container): below the view, it turns after the head; the gaze clicks its buttons.
    public class VRBarTests
    {
        [Fact]
        public void GazeOnBarButtonRunsItsCommandAfterBarFollowedTheHead()
        {
            using AppSession s = ViewInputTests.StartLobby();
            ViewInputTests.EnterStereo(s);
            s.Command("head 90 0");
            s.Command("wait 2");
            s.Command("head 24 -44");
            Assert.True(s.RunUntilScreen("scene 21ImageStereoScene", 4f), s.Screen());
        }
    }
}
