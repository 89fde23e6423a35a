using PanoramaVideoDemo.Service;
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
            // forward: the Gallery (scene 2, its 64x64 stereo image), still in the VR view
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x64", 4f), s.Screen());
            Assert.Contains("scene 21ImageStereoScene", s.Screen());
            Assert.True(VRSystemService.stereoViewEnabled);
        }
    }
}
