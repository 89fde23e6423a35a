/*
 * Drives the sample app through AppSession and checks each hotspot type and scene. A test picks
 * Stream or Download, may alter the media JSON (changeMedia) or the data folder (changeData),
 * sends text commands such as head, click and wait, and asserts on the screen text, the captured
 * log and component state. HotspotSession bundles the usual start: the first choice, a wait for a
 * screen line, a wait for the hotspot elements to load, and a record of the log messages. Its
 * classes cover hotspot types, scene timing and restarts, and error paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Playback;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Player360Tests
{
    // The sample scenes as the README's start opens them (Stream or Download in the first dialog), with the log kept.
    internal sealed class HotspotSession : IDisposable
    {
        /// <summary>
        /// The session every test drives; its RunUntil, RunUntilScreen, app, port and
        /// persistentDataPath are all reached through this field.
        /// </summary>
        public readonly AppSession s;
        /// <summary>
        /// Every message logged after the handler is added, in order, with exceptions prefixed
        /// EXCEPTION so tests can find them with StartsWith.
        /// </summary>
        public readonly List<string> log = new List<string>();
        /// <summary>
        /// Screen text taken as soon as waitFor first shows and before the wait for elements to
        /// load; the restart test reads icon sizes from it.
        /// </summary>
        public readonly string opened;

        /// <summary>
        /// waitFor is the screen text that counts as started: the default waits for the Lobby's
        /// settings hotspot, while scene tests wait for a hotspot of the scene they start in.
        /// </summary>
        public HotspotSession(string mode = "Stream", Action<JObject> changeMedia = null, string persistentDataPath = null, string waitFor = "hotspot settings",
            Action<string> changeData = null)
        {
            s = new AppSession(persistentDataPath, changeData, changeMedia: changeMedia);
            Application.logMessageReceived += (message, stack, type) => log.Add(type == LogType.Exception ? "EXCEPTION " + message : message);
            // A null mode makes no first choice; the restart test's second session starts this way
            // on a saved data folder.
            if (mode != null)
            {
                s.Choose(mode);
            }
            // Both waits are asserted, so a start that never reaches waitFor fails inside the
            // constructor, before the test body runs.
            Assert.True(s.RunUntilScreen(waitFor, 60));
            opened = s.Screen();
            // Elements that were never shown count as done, so hotspots not on display, such as
            // those outside their time window, do not hold up the start.
            Assert.True(s.RunUntil(() => UnityEngine.Object.FindObjectsOfType<HotspotElementBase>().All(e => e.loaded || !e.showed)));
        }

        public string Command(string line) { return s.Command(line); }

        public string Screen() { return s.Screen(); }

        /// <summary>
        /// Searches the live elements by model label; First throws when no element has that label,
        /// and that fails the calling test.
        /// </summary>
        public static HotspotElementBase Hotspot(string label)
        {
            return UnityEngine.Object.FindObjectsOfType<HotspotElementBase>().First(h => h.model.label == label);
        }

        /// <summary>
        /// Returns the hotspot entry whose marker label matches, inside the scene that
        /// AppSession.Scene picks; callers edit the returned object in place inside changeMedia.
        /// </summary>
        public static JObject Marker(JObject media, int scene, string label)
        {
            return (JObject)AppSession.Scene(media, scene)["hotspots"].First(h => (string)h["marker"]["label"] == label);
        }

        public void Dispose()
        {
            s.Dispose();
        }
    }

    public class HotspotTypeTests
    {
        [Fact]
        public void TextBoxOpensOnItsIconWithItsAudioAndClosesOnClose()
        {
            using (HotspotSession h = new HotspotSession())
            {
                // Command's reply shows that the click reached Welcome before its audio is
                // awaited.
                Assert.Equal("clicked Welcome", h.Command("click Welcome"));
                AudioSource audio = HotspotSession.Hotspot("Welcome").GetComponentInChildren<AudioSource>();
                Assert.True(h.s.RunUntil(() => audio.isPlaying)); // at once, or as soon as its audio has arrived
                // Lets the box finish opening before the screen text is read; the same half-second
                // wait follows the close.
                h.Command("wait 0.5");
                string screen = h.Screen();
                Assert.Contains("hotspot textBox \"Welcome\" (open)", screen);
                Assert.Contains("text \"Welcome to the tour\"", screen);
                Assert.Equal("clicked Close", h.Command("click Close"));
                h.Command("wait 0.5");
                Assert.DoesNotContain("Welcome to the tour", h.Screen());
                // Closing the box also stops the audio that opening it started.
                Assert.False(audio.isPlaying);
            }
        }

        [Fact]
        public void VideoBoxPlaysWhileOpenAndReplaysAfterTheEnd()
        {
            using (HotspotSession h = new HotspotSession())
            {
                // Welcome is opened first so that opening Clip can be seen to deactivate it.
                h.Command("click Welcome");
                h.Command("head -120 0");
                // Clip is clicked only after the head turn has brought it into view.
                h.Command("click Clip");
                MediaPlayer player = HotspotSession.Hotspot("Clip").GetComponentInChildren<MediaPlayer>();
                Assert.True(h.s.RunUntil(() => player.Control.IsPlaying(), 5));
                Assert.False(HotspotSession.Hotspot("Welcome").contentActivated);
                // Lets the clip play to its end before the box is closed.
                Assert.True(h.s.RunUntil(() => player.Control.IsFinished(), 10));
                h.Command("click Close");
                Assert.DoesNotContain("(open)", h.Screen());
                // The view looks away and back before a second click; a finished clip must start
                // over, which the check on a current time under 1000 ms confirms.
                h.Command("head 0 0");
                h.Command("head -120 0");
                h.Command("click Clip");
                Assert.True(h.s.RunUntil(() => player.Control.IsPlaying(), 5));
                Assert.True(player.Control.GetCurrentTimeMs() < 1000f);
            }
        }

        [Fact]
        public void WebLinkOpensTheAddressBehindTheOverlaySphere()
        {
            using (HotspotSession h = new HotspotSession())
            {
                // The overlay sphere's renderer; its material alpha shows whether the sphere
                // covers the view.
                MeshRenderer overlay = UnityEngine.Object.FindObjectOfType<PanoramaVideoDemo.MediaMesh.OverlaySphereOnOffAnim>().GetComponent<MeshRenderer>();
                h.Command("head -160 0");
                h.Command("click Website");
                h.Command("wait 1");
                Assert.Contains("hotspot externalLink \"Website\" (open)", h.Screen());
                // While the link box is open, the sphere is almost opaque (alpha above 0.8).
                Assert.True(overlay.material.color.a > 0.8f);
                Assert.Equal("clicked Open link", h.Command("click Open link"));
                h.Command("wait 1");
                // Opening the link shows up in the log as this line, with the address taken from
                // the sample data.
                Assert.Contains("Application.OpenURL() https://www.example.com/player360", h.log);
                // Takes the action name from each externalLink log line. For a line ending in
                // action=Visit, label=Website, the text after action= up to the next comma is
                // Visit. The three actions must come in this order.
                Assert.Equal(new[] { "Activate", "Visit", "Deactivate" }, h.log.Where(l => l.Contains("category=externalLink")).Select(l => l.Split("action=")[1].Split(',')[0]));
                Assert.DoesNotContain("(open)", h.Screen());
                // Once the box closes, the sphere fades all the way out to alpha 0.
                Assert.Equal(0f, overlay.material.color.a);
            }
        }

        [Fact]
        public void AudioMarkPlaysAndStopsOnASecondTrigger()
        {
            // audioLoop is set so the sound would go on by itself; only the second click may stop
            // it.
            using (HotspotSession h = new HotspotSession(changeMedia: media => HotspotSession.Marker(media, 1, "Ambience")["attributes"]["audioLoop"] = true))
            {
                h.Command("head 160 0");
                h.Command("click Ambience");
                AudioSource audio = HotspotSession.Hotspot("Ambience").GetComponentInChildren<AudioSource>();
                Assert.True(h.s.RunUntil(() => audio.isPlaying)); // at once, or as soon as its audio has arrived
                UnityEngine.Host.SetMouse(Vector3.zero, false);
                h.Command("click Ambience");
                // The second trigger stops the sound at once, checked without a wait, and leaves
                // no box open.
                Assert.False(audio.isPlaying);
                Assert.DoesNotContain("(open)", h.Screen());
            }
        }

        [Fact]
        public void RichMenuPagesItsCardsAndACardStartsItsScene()
        {
            // Appends copies of cards 0, 1, 2 and 0 (i % 3 for i from 0 to 3), so More tours has
            // more cards than one page shows.
            Action<JObject> moreCards = media =>
            {
                JArray cards = (JArray)HotspotSession.Marker(media, 1, "More tours")["attributes"]["elements"];
                for (int i = 0; i < 4; i++)
                {
                    cards.Add(cards[i % 3].DeepClone());
                }
            };
            using (HotspotSession h = new HotspotSession(changeMedia: moreCards))
            {
                h.Command("head 80 10"); // a little up: the Lobby's own menu cards below are out of view
                h.Command("click More tours");
                h.Command("wait 1");
                Hotspot_MenuUIManager menu = (Hotspot_MenuUIManager)HotspotSession.Hotspot("More tours");
                Func<PanoramaVideoDemo.Menu.MenuMediaItem[]> cards = () => menu.GetComponentsInChildren<PanoramaVideoDemo.Menu.MenuMediaItem>();
                // The first page shows six cards, and the screen offers a > button for the next
                // page.
                Assert.Equal(6, cards().Length);
                Assert.Contains("button [>]", h.Screen());
                Assert.Equal("clicked >", h.Command("click >"));
                h.Command("wait 1");
                // After paging, a single card is left: the one past the first six.
                Assert.Single(cards());
                // The card's Stream button starts its scene, which must come up as 30VideoScene
                // with scene id 3 selected.
                Assert.Equal("clicked Stream", h.Command("click Stream"));
                Assert.True(h.s.RunUntilScreen("scene 30VideoScene", 30));
                Assert.Equal(3, DataContainer.instance.selectedSceneId);
            }
        }

        [Fact]
        public void QuizAllowsARetryThenLocksTheRightAnswerAndCloses()
        {
            using (HotspotSession h = new HotspotSession())
            {
                h.Command("head 40 0");
                h.Command("click Quiz");
                h.Command("wait 1");
                // Canyon is a wrong answer, so the quiz stays open for another try.
                Assert.Equal("clicked Canyon", h.Command("click Canyon"));
                h.Command("wait 2.5");
                // After the wrong answer's delay, Canyon is disabled and River stays enabled; the
                // newline after [River] rules out a (disabled) suffix.
                Assert.Contains("button [Canyon] (disabled)", h.Screen());
                Assert.Contains("button [River]\n", h.Screen());
                Assert.Equal("clicked River", h.Command("click River"));
                AudioSource audio = HotspotSession.Hotspot("Quiz").GetComponentInChildren<AudioSource>();
                Assert.True(h.s.RunUntil(() => audio.isPlaying, 5)); // the right answer's chime, once the answer resolves
                // Once River, the right answer, is taken, the other buttons and Close are locked
                // while the box is still open; the box must then close on its own within the wait.
                Assert.Contains("button [Forest] (disabled)", h.Screen());
                Assert.Contains("button [Close] (disabled)", h.Screen());
                Assert.Contains("hotspot quiz \"Quiz\" (open)", h.Screen());
                Assert.True(h.s.RunUntil(() => !h.Screen().Contains("(open)"), 5));
            }
        }

        [Fact]
        public void SettingsPanelSavesAChangedOptionAndShowsTheHubsTexts()
        {
            using (HotspotSession h = new HotspotSession())
            {
                // UserSetting.json in the session's data folder holds the saved options; its text
                // before any click is the baseline.
                string file = Path.Combine(h.s.persistentDataPath, "UserSetting.json");
                string saved = File.ReadAllText(file);
                bool before = (bool)JObject.Parse(saved)["enableStreaming"];
                h.Command("head 0 -30");
                h.Command("click Settings");
                h.Command("wait 1");
                Assert.Equal(saved, File.ReadAllText(file)); // opening the panel changes no option
                Assert.Equal("clicked Streaming", h.Command("click Streaming"));
                h.Command("wait 0.5");
                // One click on Streaming flips enableStreaming in the saved file, so the value
                // must now be the opposite of the one read at the start.
                Assert.Equal(!before, (bool)JObject.Parse(File.ReadAllText(file))["enableStreaming"]);

                // The three text buttons must appear in this order, one per line.
                Assert.Contains("button [Data policy]\nbutton [Cookie notice]\nbutton [Imprint]", h.Screen());
                Assert.Equal("clicked Imprint", h.Command("click Imprint"));
                // Imprint opens a SimpleDialog whose first text line is the imprint from the
                // sample data.
                Assert.Contains("dialog SimpleDialog(Clone)\ntext \"Sample imprint: PLAYER360 sample content.\"", h.Screen());
            }
        }

        // The quiz counts as loaded only once its icon and its question picture have arrived.
        [Fact]
        public void QuizLoadsOnceItsIconAndQuestionPictureHaveArrived()
        {
            using (AppSession s = new AppSession().Choose("Stream"))
            {
                Hotspot_QuizBoxUI quiz = null;
                // Waits for the first quiz view whose loaded flag is set; both pictures must
                // already be in place at that moment.
                Assert.True(s.RunUntil(() => (quiz = UnityEngine.Object.FindObjectsOfType<Hotspot_QuizBoxUI>().FirstOrDefault(q => q.loaded)) != null, 60));
                // The Icon texture must already be the 16-pixel-wide one, and QuestionBackground
                // must already have its sprite.
                Assert.Equal(16, quiz.GetComponentsInChildren<RawImage>().First(i => i.name == "Icon").texture.width);
                Assert.NotNull(quiz.GetComponentsInChildren<Image>().First(i => i.name == "QuestionBackground").sprite);
            }
        }
    }

    public class HotspotSceneTests
    {
        /// <summary>
        /// startMedia 3 starts the app in River, scene 3 of the media JSON, instead of the Lobby.
        /// </summary>
        private static readonly Action<JObject> startInRiver = media => media["startMedia"] = 3;

        [Fact]
        public void VideoSceneShowsEachHotspotInItsTimeWindowAndPausesForAnOpenBox()
        {
            using (HotspotSession h = new HotspotSession(changeMedia: startInRiver, waitFor: "hotspot textBox \"River facts\""))
            {
                PlaybackControllerBase player = PanoramaVideoDemo.SceneVideo.VideoSceneScriptBase.GetCurrentPlayer();
                // Bridge is outside its time window at the start and only shows later.
                Assert.DoesNotContain("\"Bridge\"", h.Screen());
                // Side clip opens by itself, and a second later the main video is paused while
                // that box stays open.
                Assert.True(h.s.RunUntilScreen("hotspot videoBox \"Side clip\" (open)", 10));
                h.Command("wait 1");
                Assert.False(player.isPlaying);
                h.Command("head -120 0");
                Assert.Equal("clicked Close", h.Command("click Close"));
                // Closing the box lets the main video play again.
                Assert.True(h.s.RunUntil(() => player.isPlaying, 5));
                // Past 3200 on the player's clock, River facts has left its window, and Bridge and
                // River quiz are inside theirs.
                Assert.True(h.s.RunUntil(() => player.currentTime >= 3200, 10));
                string screen = h.Screen();
                Assert.DoesNotContain("\"River facts\"", screen);
                Assert.Contains("hotspot imageBox \"Bridge\"", screen);
                Assert.Contains("hotspot quiz \"River quiz\"", screen);
            }
        }

        // River looping (its end action is itself): the side clip's time window comes round again
        [Fact]
        public void VideoBoxPlaysItsClipEachTimeItsTimeWindowOpens()
        {
            using (HotspotSession h = new HotspotSession(changeMedia: media =>
            {
                startInRiver(media);
                // endAction 3 makes River follow itself. With pauseVideo off, the main video keeps
                // running while Side clip is open.
                AppSession.Scene(media, 3)["endAction"] = 3;
                HotspotSession.Marker(media, 3, "Side clip")["attributes"]["pauseVideo"] = false;
            }, waitFor: "hotspot videoBox \"Side clip\" (open)"))
            {
                PlaybackControllerBase player = PanoramaVideoDemo.SceneVideo.VideoSceneScriptBase.GetCurrentPlayer();
                MediaPlayer clip = HotspotSession.Hotspot("Side clip").GetComponentInChildren<MediaPlayer>();
                // The player's time first passes 5500 and then falls back to between 1500 and
                // 5000. Time going down means the video looped, and Side clip's window is open
                // again.
                Assert.True(h.s.RunUntil(() => player.currentTime >= 5500, 10));
                Assert.True(h.s.RunUntil(() => player.currentTime >= 1500 && player.currentTime < 5000, 10));
                Assert.Contains("hotspot videoBox \"Side clip\" (open)", h.Screen());
                // The clip must play again on this second opening.
                Assert.True(h.s.RunUntil(() => clip.Control.IsPlaying(), 3));
            }
        }

        // River facts opens by itself at 2 s and pauses the video; Bridge, that pauses too but was never opened, leaves at 2 s
        [Fact]
        public void HidingAnUnopenedPausingHotspotKeepsTheVideoPausedForTheOpenBox()
        {
            using (HotspotSession h = new HotspotSession(changeMedia: media =>
            {
                MediaApp.River(media);
                JObject facts = HotspotSession.Marker(media, 3, "River facts");
                facts["marker"]["startTime"] = 2;
                facts["marker"]["endTime"] = 6;
                facts["marker"]["autoplay"] = true;
                facts["attributes"]["pauseVideo"] = true;
                HotspotSession.Marker(media, 3, "Bridge")["marker"]["startTime"] = 0;
                HotspotSession.Marker(media, 3, "Bridge")["marker"]["endTime"] = 2;
            }, waitFor: "hotspot imageBox \"Bridge\""))
            {
                PlaybackControllerBase player = PanoramaVideoDemo.SceneVideo.VideoSceneScriptBase.GetCurrentPlayer();
                Assert.True(h.s.RunUntilScreen("hotspot textBox \"River facts\" (open)", 10));
                // Checked a second after the box opens, so Bridge's exit at 2 has already
                // happened.
                h.Command("wait 1");
                Assert.DoesNotContain("\"Bridge\"", h.Screen());
                Assert.False(player.isPlaying);
            }
        }

        [Fact]
        public void TrialWatermarkSurroundsTheViewer()
        {
            using (HotspotSession h = new HotspotSession())
            {
                // The screen lists the watermark text with x12.
                Assert.Contains("text \"made with PLAYER360\" x12", h.Screen());
                Text[] marks = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text == "made with PLAYER360").ToArray();
                // Each mark's MarkerText lies 6 units from its parent's origin, compared to three
                // decimal places, so all marks sit at the same distance around the viewer.
                Assert.All(marks, t => Assert.Equal(6f, t.GetComponentInParent<PanoramaVideoDemo.MediaInteractive.SimpleMarker.MarkerText>().transform.localPosition.magnitude, 3));
            }
        }

        [Fact]
        public void HotspotsWorkAfterARestartFromTheSavedSceneData()
        {
            string folder;
            // A first run in Download mode fills the data folder that the second run reuses.
            using (HotspotSession first = new HotspotSession("Download"))
            {
                Assert.Contains("hotspot imageBox \"Picture\"", first.opened);
                // The icon on the first screen is already the 16x16 one, with no 4x4 icon in its
                // place.
                Assert.DoesNotContain("image Icon 4x4", first.opened);
                Assert.Contains("image Icon 16x16", first.opened);
                folder = first.s.persistentDataPath;
            }
            // The second run reuses that folder without a first choice, and changeData deletes
            // media.json from it, so the hotspots must come from the saved scene data.
            using (HotspotSession h = new HotspotSession(null, persistentDataPath: folder, changeData: data => File.Delete(Path.Combine(data, "media.json"))))
            {
                h.Command("click Welcome");
                h.Command("wait 0.5");
                // Welcome still opens and shows its text after the restart.
                Assert.Contains("text \"Welcome to the tour\"", h.Screen());
            }
        }
    }

    // Elements that were never loaded (streaming, outside their time window) and pooled views used again.
    public class HotspotErrorPathTests
    {
        [Fact]
        public void HidingAndUnloadingHotspotsThatNeverLoadedKeepsTheSceneWorking()
        {
            // Copies the Lobby's More tours and Settings hotspots into River with a window from 4
            // to 6 and starts in River, so those copies exist there but are not shown at the
            // start.
            Action<JObject> lateHotspots = media =>
            {
                media["startMedia"] = 3;
                JArray river = (JArray)AppSession.Scene(media, 3)["hotspots"];
                foreach (string label in new[] { "More tours", "Settings" })
                {
                    JObject late = (JObject)HotspotSession.Marker(media, 1, label).DeepClone();
                    late["marker"]["startTime"] = 4;
                    late["marker"]["endTime"] = 6;
                    river.Add(late);
                }
            };
            using (HotspotSession h = new HotspotSession(changeMedia: lateHotspots, waitFor: "hotspot textBox \"River facts\""))
            {
                // A pause and a resume, each followed by one Step of the app, reach the elements
                // that never loaded.
                UnityEngine.Host.SetPause(true);
                h.s.app.Step();
                UnityEngine.Host.SetPause(false);
                h.s.app.Step();
                Assert.Contains("hotspot textBox \"River facts\"", h.Screen());
                // Going home unloads River while those elements are still unloaded. The Lobby must
                // come up, and no exception may be logged.
                Assert.Equal("clicked home", h.Command("click home"));
                Assert.True(h.s.RunUntilScreen("hotspot textBox \"Welcome\"", 30));
                Assert.DoesNotContain(h.log, l => l.StartsWith("EXCEPTION"));
            }
        }

        // Download mode, a hotspot audio that can't be decoded: the scene still finishes loading.
        [Fact]
        public void UndecodableHotspotAudioStillLetsTheSceneLoad()
        {
            // Welcome's audio points to noise-499.mp3, and changeData writes plain text to that
            // file in the data folder's media directory.
            using (HotspotSession h = new HotspotSession("Download",
                media => HotspotSession.Marker(media, 1, "Welcome")["attributes"]["audioUrl"] = "{host}/media/noise-499.mp3",
                changeData: data => File.WriteAllText(Path.Combine(data, "media", "noise-499.mp3"), "not audio")))
            {
                // The watermark line on screen shows that the scene finished loading.
                Assert.Contains("text \"made with PLAYER360\" x12", h.Screen());
            }
        }

        // A marker sent without its label: the scene and its hotspots still load, that one without a label.
        [Fact]
        public void MarkerWithoutALabelStillLetsTheSceneLoad()
        {
            // Removes only the label key from Picture's marker; the rest of the entry stays.
            using (HotspotSession h = new HotspotSession(changeMedia: media => ((JObject)HotspotSession.Marker(media, 1, "Picture")["marker"]).Remove("label")))
            {
                // The image box is listed with an empty label, followed by its button and its
                // icon.
                Assert.Contains("hotspot imageBox \"\"\nbutton [FeatureButton]\nimage Icon 16x16", h.Screen());
            }
        }

        // A settings hotspot built without a content switcher (its panel always shows) still loads.
        [Fact]
        public void SettingsHotspotWithoutAContentSwitcherLoads()
        {
            using (AppSession s = new AppSession())
            {
                // Reads the private elements array of the FeatureAssetCollection resource by
                // reflection. If either field name changes, GetField returns null and this line
                // throws.
                GameObject[] features = (GameObject[])typeof(AppFeatureAsset).GetField("elements", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(Resources.Load<AppFeatureAsset>("FeatureAssetCollection"));
                // The first feature object that carries an MIManager supplies the predefined
                // element definitions.
                MIManager manager = features.Select(f => f.GetComponent<MIManager>()).First(m => m != null);
                MIDefineObject define = (MIDefineObject)typeof(MIManager).GetField("preDefinedElementsObject", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                // Sets contentSwitcher to null on the settings prefab before Choose, so the
                // hotspot built afterwards comes from the changed prefab.
                TestEngine.Set(define.GetElementPrefab("settings"), "contentSwitcher", null);
                s.Choose("Stream");
                Assert.True(s.RunUntilScreen("hotspot settings", 60));
                // Loading must still finish for the Settings hotspot.
                Assert.True(s.RunUntil(() => HotspotSession.Hotspot("Settings").loaded));
            }
        }

        // River's Bridge picture fails; its pooled image box then serves the Lobby's Picture, through a River box that never loaded.
        [Fact]
        public void PooledImageBoxAfterAFailedPictureAnswersOnlyTheNextRequest()
        {
            Action<JObject> failedBridge = media =>
            {
                // The copy that starts at 5 is the River box that never loaded. The original
                // Bridge is pointed at gone-399.png, whose request fails.
                MediaApp.River(media);
                JObject bridge = HotspotSession.Marker(media, 3, "Bridge");
                JObject never = (JObject)bridge.DeepClone();
                never["marker"]["startTime"] = 5;
                ((JArray)AppSession.Scene(media, 3)["hotspots"]).Add(never);
                bridge["attributes"]["imgUrl"] = "{host}/media/gone-399.png";
            };
            using (HotspotSession h = new HotspotSession(changeMedia: failedBridge, waitFor: "hotspot imageBox \"Bridge\""))
            {
                // Waits for the failure line that names that address on the session's local port.
                Assert.True(h.s.RunUntil(() => h.log.Any(l => l.Contains("failed. url=http://127.0.0.1:" + h.s.port + "/media/gone-399.png"))));
                Assert.Equal("clicked home", h.Command("click home"));
                Assert.True(h.s.RunUntilScreen("hotspot settings", 30));
                Assert.Equal("clicked Picture", h.Command("click Picture"));
                // The expected text ends with Picture's 48x32 image; the current screen is passed
                // as the message shown when the wait fails.
                Assert.True(h.s.RunUntilScreen("hotspot imageBox \"Picture\" (open)\nbutton [Close]\nimage Image 48x32", 5), h.Screen());
                Assert.DoesNotContain(h.log, l => l.StartsWith("EXCEPTION"));
            }
        }

        [Fact]
        public void PooledTriggersAndQuizViewsAnswerOnceAfterTheSceneIsEnteredAgain()
        {
            using (HotspotSession h = new HotspotSession())
            {
                // A trip to 21ImageStereoScene and back home makes the Lobby's triggers and quiz
                // views serve a second time.
                h.Command("click forward");
                Assert.True(h.s.RunUntilScreen("scene 21ImageStereoScene", 30));
                h.Command("click home");
                Assert.True(h.s.RunUntilScreen("hotspot settings", 30));
                h.s.RunUntil(() => UnityEngine.Object.FindObjectsOfType<HotspotElementBase>().All(e => e.loaded));
                // Clearing the log makes the counts below cover only this visit.
                h.log.Clear();
                h.Command("head 40 0");
                h.Command("click Quiz");
                h.Command("wait 1");
                h.Command("click River");
                h.Command("wait 2.5");
                // Exactly one Activate for Quiz and one Answer are allowed; a reused view that
                // answered twice would log two.
                Assert.Single(h.log, l => l.Contains("action=Activate, label=Quiz"));
                Assert.Single(h.log, l => l.Contains("action=Answer"));
                Assert.Contains("button [Close] (disabled)", h.Screen());
            }
        }
    }
}
