using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using UnityEngine;
using Xunit;

namespace Player360Tests
{
    // The rules and edges of the view and input jobs: a gaze that moves on, a head tilt past straight up, focus, dialogs and scene changes.
    public class ViewInputRulesTests
    {
        [Fact]
        public void GazeMovedOnBeforeDelayClicksNothing()
        {
            using AppSession s = ViewInputTests.StartLobby();
            ViewInputTests.EnterStereo(s);
            // Held for 1 s, below the delay that GazeHeldOnMarkerClicksAfterDelay puts between 1.5
            // and 2.2 s.
            s.Command("head -40 0");
            s.Command("wait 1");
            // Turning away must drop the time gathered so far, so the 2 s that follow cannot add
            // up to a click.
            s.Command("head 11 -38");
            s.Command("wait 2");
            string screen = s.Screen();
            Assert.Contains("scene 20ImageScene", screen);
            Assert.DoesNotContain("\"Picture\" (open)", screen);
        }

        [Fact]
        public void HeadTiltPastStraightUpIsRefused()
        {
            using AppSession s = ViewInputTests.StartLobby();
            s.Command("head 0 60");
            // A tilt to 120 would pass straight up, so the view stays at 60 and forward is (0, sin
            // 60, cos 60), about (0, 0.87, 0.5).
            s.Command("head 0 120");
            Vector3 forward = UserRigManager.GetActiveCamera().transform.forward;
            Assert.Equal(0.87f, forward.y, 2);
            Assert.Equal(0.5f, forward.z, 2);
        }

        // A gaze device switched off and on again (the VR view left and entered again) while it points at a reaction enters it again.
        [Fact]
        public void GazeDeviceSwitchedOffAndOnEntersItsReactionAgain()
        {
            TestEngine.Start();
            RayInputDevice gaze = new GameObject("Gaze").AddComponent<RayInputDevice>();
            // A mask of -1 sets every layer bit, so the marker is hit on whatever layer it has.
            TestEngine.Set(gaze, "includedLayers", (LayerMask)(-1));
            GameObject marker = new GameObject("Marker");
            marker.transform.position = new Vector3(0f, 0f, 5f);
            marker.AddComponent<BoxCollider>();
            RayInputReaction reaction = marker.AddComponent<RayInputReaction>();
            int ins = 0, outs = 0;
            reaction.onRayInEvent.AddListener(() => ins++);
            reaction.onRayOutEvent.AddListener(() => outs++);
            Host.Frame(1f / 30f);

            gaze.enabled = false;
            gaze.enabled = true;
            Host.Frame(1f / 30f);
            gaze.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Host.Frame(1f / 30f);
            // Two of each: the first entry is paired with the out on switching off, and the entry
            // after switching on is paired with the out on turning 90 degrees away.
            Assert.Equal((2, 2), (ins, outs));
        }

        [Fact]
        public void GazeWaitsWhileAppHasNoFocus()
        {
            using AppSession s = ViewInputTests.StartLobby();
            ViewInputTests.EnterStereo(s);
            Host.SetFocus(false);
            s.Command("head -40 0");
            // This wait is longer than the gaze click delay, so an open here would mean the gaze
            // ran without focus.
            s.Command("wait 2.5");
            Assert.DoesNotContain("\"Picture\" (open)", s.Screen());

            Host.SetFocus(true);
            Assert.True(s.RunUntilScreen("hotspot imageBox \"Picture\" (open)", 5f));
        }

        [Fact]
        public void OpenDialogIsClearedOnSceneChange()
        {
            using AppSession s = ViewInputTests.StartLobby();
            s.Command("key Escape");
            Assert.True(s.RunUntilScreen("dialog SimpleDialog(Clone)", 3f));
            // The scene is changed while the exit dialog is still open.
            s.Command("click forward");
            Assert.True(s.RunUntilScreen("scene 21ImageStereoScene"));
            s.Command("wait 1");
            Assert.DoesNotContain("dialog", s.Screen());
        }
    }
}
