using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.VRCamera;
using UnityEngine;
using Xunit;

namespace Player360Tests
{
    // The view and input jobs through the camera rig, gaze and pointer devices the host builds, with the user's head turns, drags, clicks and keys.
    public class ViewInputTests
    {
        // The start scene (Lobby, streamed) with its hotspots placed.
        internal static AppSession StartLobby()
        {
            AppSession s = new AppSession().Choose("Stream");
            // The screen dump is the failure message, so a failed start shows what was on screen.
            Assert.True(s.RunUntilScreen("hotspot imageBox \"Picture\""), s.Screen());
            s.Command("wait 1");
            return s;
        }

        internal static void EnterStereo(AppSession s)
        {
            s.Command("click VR");
            // A filled XR node list marks the stereo view as running.
            Assert.True(s.RunUntil(() => VRSystemService.xrNodeList.Count > 0));
        }

        [Fact]
        public void VRButtonSwitchesToStereoAndBackKeyLeavesIt()
        {
            using AppSession s = StartLobby();
            CustomMainCameraBehaviour camera = UserRigManager.GetActiveCameraBehaviour();
            // Passing true finds the gaze device while it is inactive in the flat view.
            Assert.False(camera.GetComponentInChildren<RayInputDevice>(true).gameObject.activeInHierarchy);

            EnterStereo(s);
            Assert.True(VRSystemService.stereoViewEnabled);
            Assert.DoesNotContain("button [VR]", s.Screen());
            Assert.True(camera.GetComponentInChildren<RayInputDevice>().isActiveAndEnabled);
            Assert.False(camera.GetComponentInChildren<ScreenInputDevice>().enabled);

            s.Command("key Escape");
            Assert.True(s.RunUntil(() => VRSystemService.xrNodeList.Count == 0));
            Assert.False(VRSystemService.stereoViewEnabled);
            Assert.Contains("scene 20ImageScene", s.Screen());
            Assert.Contains("button [VR]", s.Screen());
            Assert.True(camera.GetComponentInChildren<ScreenInputDevice>().enabled);
        }

        // the hub's default user setting (optionDefaultStereoView) on a first start
        [Fact]
        public void HubDefaultOpensTheFirstSceneInTheVRView()
        {
            using AppSession s = new AppSession(changeMedia: media => media["optionDefaultStereoView"] = true).Choose("Stream");
            Assert.True(s.RunUntilScreen("sphere MediaMesh 64x32"));
            Assert.True(s.RunUntil(() => VRSystemService.xrNodeList.Count > 0));
            Assert.True(VRSystemService.stereoViewEnabled);
            Assert.DoesNotContain("button [VR]", s.Screen());
        }

        [Fact]
        public void DragAndHeadTurnLookAround()
        {
            using AppSession s = StartLobby();
            Assert.Equal(Vector3.zero, UserRigManager.GetActiveCameraRotation());

            s.Command("drag 300 0");
            // A 300 pixel drag turns the yaw by 297.5 degrees.
            Assert.Equal(297.5f, UserRigManager.GetActiveCameraRotation().y, 1);

            // Head commands set the pitch rather than add to it: 30 then 60 ends at 60, not 90.
            s.Command("head 0 30");
            s.Command("head 0 60");
            Vector3 view = UserRigManager.GetActiveCameraRotation();
            // Looking up 60 degrees reads as 300, since Euler angles come back in 0..360. The yaw
            // from the drag is kept under the head turn.
            Assert.Equal(300f, view.x, 1);
            Assert.Equal(297.5f, view.y, 1);
        }

        [Fact]
        public void GazeHeldOnMarkerClicksAfterDelay()
        {
            using AppSession s = StartLobby();
            EnterStereo(s);
            s.Command("head -40 0");
            EyeGazeRayCursor cursor = UserRigManager.GetActiveCamera().GetComponentInChildren<EyeGazeRayCursor>();
            Assert.Equal(6f, cursor.transform.localPosition.z, 1);

            // Between these two waits the click fires, so the gaze delay lies between 1.5 and 2.2
            // s.
            s.Command("wait 1.5");
            Assert.DoesNotContain("hotspot imageBox \"Picture\" (open)", s.Screen());
            s.Command("wait 0.7");
            Assert.Contains("hotspot imageBox \"Picture\" (open)", s.Screen());
            Assert.Contains("image Image 48x32", s.Screen());
            RectTransform box = (RectTransform)Object.FindObjectOfType<ImageBoxUIView>().transform;
            // The 48x32 image keeps its aspect in the box: 320 / 48 * 32 is about 213.
            Assert.Equal(new Vector2(320f, 213f), box.rect.size);
        }

        [Fact]
        public void GazeHeldOnAMenuCardButtonClicksIt()
        {
            using AppSession s = StartLobby();
            EnterStereo(s);
            Transform stream = System.Array.Find(Object.FindObjectOfType<PanoramaVideoDemo.Menu.MenuMediaItem>().GetComponentsInChildren<UnityEngine.UI.Button>(), b => b.name == "Stream").transform;
            Vector3 to = stream.position - UserRigManager.GetActiveCamera().transform.position;
            // Yaw is atan2(x, z) and pitch is atan2(y, horizontal distance), both in degrees. The
            // invariant culture keeps a dot as the decimal separator.
            s.Command(System.FormattableString.Invariant($"head {Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg} {Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg}"));
            s.Command("wait 1");
            // After 1 s the scene has not changed yet. The click comes within the 5 s that follow.
            Assert.Equal(1, DataContainer.instance.selectedSceneId);
            Assert.True(s.RunUntil(() => DataContainer.instance.selectedSceneId != 1, 5));
        }

        [Fact]
        public void ExitDialogStacksOverDownloadDialogAndIsAnswered()
        {
            using AppSession s = new AppSession();
            Assert.True(s.RunUntilScreen("text \"Download size: 1 MB\""));

            s.Command("key Escape");
            s.Command("wait 1");
            string screen = s.Screen();
            Assert.True(screen.Contains("dialog SimpleDialog(Clone)"), screen);
            Assert.DoesNotContain("dialog DownloadDialog", screen);
            Assert.Contains("button [OK]", screen);

            // Cancel closes only the exit dialog. The download dialog comes back and the app keeps
            // running.
            Assert.StartsWith("clicked", s.Command("click Cancel"));
            Assert.True(s.RunUntilScreen("dialog DownloadDialog", 3f));
            Assert.DoesNotContain("SimpleDialog", s.Screen());
            Assert.False(s.app.hasQuit);

            s.Command("wait 0.5");
            Assert.StartsWith("clicked", s.Command("click Stream"));
            Assert.True(s.RunUntilScreen("scene 20ImageScene"));
            Assert.DoesNotContain("dialog", s.Screen());
        }

        // The splash screen shows the app's version.
        [Fact]
        public void SplashShowsTheAppVersion()
        {
            using AppSession s = new AppSession();
            Assert.True(s.RunUntilScreen("text \"" + Application.version + "\"", 3f), s.Screen());
        }
    }
}
