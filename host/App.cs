/*
 * Runs the Unity player in-process. The constructor sets the persistent data path, resets engine
 * and static state if an App already ran in this process, starts the content server, builds assets
 * and scenes and loads the splash scene. Step and Wait advance the engine in fixed 1/30 s frames,
 * sleeping when paced to real time or while the network is awaited. Command parses a text line
 * into simulated input; each kind sets the host's input and steps frames, so press and release
 * fall in separate frames. Screen walks the visible hierarchy and prints one line per described
 * component, folding repeats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;

namespace Player360.Host
{
    // The app as Unity's player runs it: the content server stand-in, the registered scenes and assets, the frame loop
    // (fixed deltaTime, paced to real time or not) and the user's input, given as commands. Tests start it in-process;
    // each new App starts like entering play mode again (a fresh engine and the project's static state).
    public class App : IDisposable
    {
        /// <summary>
        /// Each Step advances engine time by 1/FPS; when it sleeps, it sleeps 1000/FPS = 33 ms in
        /// integer division.
        /// </summary>
        public const int FPS = 30;
        /// <summary>
        /// Process-wide: the second and later App in a process resets the engine and statics before
        /// starting again.
        /// </summary>
        private static bool started;
        private readonly ContentServer.Server server;
        /// <summary>
        /// When false, Step sleeps only while the host waits for network answers, so time-driven
        /// scenes run faster than the wall clock.
        /// </summary>
        private readonly bool realTime;
        /// <summary>
        /// Last yaw and pitch given by the head command, echoed in its reply; the engine's pose is
        /// not read back into it.
        /// </summary>
        private Vector2 head;

        public bool hasQuit { get { return UnityEngine.Host.isQuitRequested; } }

        /// <summary>
        /// The port goes both to the server and to Assets, which rewrites the settings' server
        /// address for any port other than the default.
        /// </summary>
        public App(int port = 8360, string persistentDataPath = null, string dataFolder = null, bool realTime = true, string appSettingFile = null)
        {
            this.realTime = realTime;
            // Without an argument, a fixed folder under the system temp path is used, so
            // successive runs share whatever was saved there.
            UnityEngine.Host.persistentDataPath = persistentDataPath ?? Path.Combine(Path.GetTempPath(), "Player360", "persistent");
            Directory.CreateDirectory(UnityEngine.Host.persistentDataPath);
            // Reset runs before anything of this run is created; the first App in a process skips
            // it.
            if (started)
            {
                Reset();
            }
            started = true;
            string baseDir = AppContext.BaseDirectory;
            // Content comes from dataFolder, by default a data folder next to the binaries; the
            // server is also given the persistent data path.
            server = new ContentServer.Server(port, dataFolder ?? Path.Combine(baseDir, "data"), UnityEngine.Host.persistentDataPath);
            server.Start();
            // Built before the first LoadScene; the Scenes instance itself is not kept.
            new Scenes(new Assets(Path.Combine(baseDir, "Resources"), port, appSettingFile));
            SceneManager.LoadScene("03SplashSphere");
        }

        // Like entering play mode again: a fresh engine and the project's static fields back to their first values.
        public static unsafe void Reset()
        {
            // Engine state first, then the static state of the project's types.
            UnityEngine.Host.Reset();
            // Only types in the assembly that holds AppManager are visited.
            foreach (Type type in typeof(AppManager).Assembly.GetTypes())
            {
                // Open generic types have no concrete static storage, so their fields cannot be
                // set and are skipped.
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                // DeclaredOnly gives each field to the type that declares it, so an inherited
                // static is reset once, by its owner.
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Constants and readonly fields are skipped; readonly ones get new values only
                    // if the static constructor run below assigns them.
                    if (!f.IsLiteral && !f.IsInitOnly)
                    {
                        // Value types go back to their zero value, references to null, as before
                        // any initializer ran.
                        f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    }
                }
                // the static constructor's code once more (reflection's Invoke no longer reruns an initialized type)
                if (type.TypeInitializer != null && !type.IsDefined(typeof(CompilerGeneratedAttribute)))
                {
                    ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
                }
            }
        }

        /// <summary>
        /// Stops only the content server; engine and static state stay until the next App resets
        /// them.
        /// </summary>
        public void Dispose()
        {
            server.Stop();
        }

        public void Step(int frames = 1)
        {
            // The hasQuit check ends the loop early, so no frames run after a quit request.
            for (int i = 0; i < frames && !hasQuit; i++)
            {
                // Each frame advances the engine by exactly 1/30 s whatever the wall time.
                UnityEngine.Host.Frame(1f / FPS);
                // tests run the frames at once, but not ahead of the network: its answers take the real time they take
                if (realTime || UnityEngine.Host.isWaitingForNetwork)
                {
                    // Thirty paced frames sleep 30 × 33 = 990 ms plus the frames' own time.
                    Thread.Sleep(1000 / FPS);
                }
            }
        }

        public void Wait(float seconds)
        {
            // Rounds up to whole frames: 1 s is 30 frames, 0.05 s is ceil(1.5) = 2.
            Step(Mathf.CeilToInt(seconds * FPS));
        }

        #region commands
        public const string HELP = "commands: click <button label or name> | key <KeyCode> (Escape = back) | drag <dx> <dy> (drag 0 0 taps the middle) | head <yaw> [pitch] | focus on|off | pause on|off | wait <seconds> | screen | quit";

        public string Command(string line)
        {
            // At most two parts, the command word and the rest, so a click label may contain
            // spaces.
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            // The command word ignores case; the argument is passed on as typed, only trimmed.
            switch (words.Length > 0 ? words[0].ToLowerInvariant() : string.Empty)
            {
                case "":
                    return string.Empty;
                case "click":
                    return Click(arg);
                case "key":
                    // Enum.Parse ignores case but throws on an unknown name, so a bad key name
                    // raises an exception instead of returning the help text.
                    KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), arg, true);
                    // Pressed for one frame and released in the next, so the app sees the press
                    // and the release in separate frames.
                    UnityEngine.Host.SetKey(key, true);
                    Step();
                    UnityEngine.Host.SetKey(key, false);
                    Step();
                    return "key " + key;
                case "drag":
                    // Needs two numbers: "drag 5" fails when d[1] is read, and non-numeric text
                    // fails in float.Parse.
                    float[] d = Numbers(arg);
                    Drag(d[0], d[1]);
                    return "dragged";
                case "head":
                    float[] h = Numbers(arg);
                    // Pitch is 0 when only the yaw is given.
                    Head(h[0], h.Length > 1 ? h[1] : 0f);
                    return "head " + head.x + " " + head.y;
                case "focus":
                    UnityEngine.Host.SetFocus(OnOff(arg));
                    Step();
                    return "focus " + arg;
                case "pause":
                    UnityEngine.Host.SetPause(OnOff(arg));
                    Step();
                    return "pause " + arg;
                case "wait":
                    Wait(Numbers(arg)[0]);
                    // The reply shows engine time with one decimal and a dot whatever the culture.
                    return "time " + Time.time.ToString("0.0", CultureInfo.InvariantCulture);
                case "screen":
                    return Screen();
                case "quit":
                    // Quit only makes the request; one more frame runs directly through the host,
                    // bypassing Step's hasQuit check.
                    Application.Quit();
                    UnityEngine.Host.Frame(1f / FPS);
                    return "quit";
                default:
                    // Unknown words return the help text instead of throwing.
                    return HELP;
            }
        }

        private static float[] Numbers(string arg)
        {
            // Invariant culture, so "0.5" parses the same on machines whose locale uses a decimal
            // comma.
            return arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        private static bool OnOff(string arg)
        {
            // Exact, case-sensitive match: "On" is rejected with an exception.
            if (arg != "on" && arg != "off")
            {
                throw new ArgumentException("on or off, not \"" + arg + "\"");
            }
            return arg == "on";
        }

        // a pointer click on the button the user sees with that label (its text, else its image's sprite) or name; of several, the first in view
        private string Click(string label)
        {
            // Matches either the shown label or the GameObject name, ignoring case, among
            // selectables in visible branches only.
            List<Selectable> named = Visible<Selectable>().Where(s => string.Equals(Label(s), label, StringComparison.OrdinalIgnoreCase)
                || string.Equals(s.gameObject.name, label, StringComparison.OrdinalIgnoreCase)).ToList();
            // Overlay buttons always get a point, so this only passes over world-space buttons out
            // of view; the first match is kept so the reply can say it is not in view.
            Selectable target = named.FirstOrDefault(s => ScreenPoint(s) != null) ?? named.FirstOrDefault();
            if (target == null)
            {
                return "no button \"" + label + "\"";
            }
            // Replies use the target's own label, so a click by name reports what the user would
            // read.
            label = Label(target);
            Canvas canvas = target.GetComponentInParent<Canvas>();
            // World-space buttons are pressed through the simulated mouse ray instead of direct
            // events.
            if (canvas != null && canvas.renderMode == RenderMode.WorldSpace)
            {
                return PointAndClick(target, label);
            }
            // A disabled button is reported rather than clicked, before any raycast.
            if (!target.IsInteractable())
            {
                return "\"" + label + "\" is disabled";
            }
            PointerEventData data = new PointerEventData(EventSystem.current) { position = ScreenPoint(target).Value };
            List<RaycastResult> hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(data, hits);
            // Only the topmost hit counts: if it does not belong to the target, for example a
            // dialog lying over it, the click is refused and the covering object is named.
            if (hits.Count == 0 || hits[0].gameObject.GetComponentInParent<Selectable>() != target)
            {
                return "\"" + label + "\" is covered" + (hits.Count > 0 ? " by " + hits[0].gameObject.name : string.Empty);
            }
            // Down, up, then click, the order a real tap delivers, so handlers that watch the
            // press state see a whole cycle before the click.
            ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target.gameObject, data, ExecuteEvents.pointerClickHandler);
            // One frame lets the click's effects run before the reply.
            Step();
            return "clicked " + label;
        }

        // a button in the 3D view: the mouse moves to where the camera shows it, then presses and releases (the pointer ray)
        private string PointAndClick(Selectable target, string label)
        {
            Vector3? shown = ScreenPoint(target);
            if (shown == null)
            {
                return "\"" + label + "\" is not in view (turn the head)";
            }
            // Without an active screen pointer (VR view) the mouse cannot press world buttons, so
            // the reply points to the gaze instead.
            if (ScreenInputDevice.instance == null || !ScreenInputDevice.instance.isActiveAndEnabled)
            {
                return "the pointer is off (VR view): \"" + label + "\" answers the gaze (turn the head to it and wait)";
            }
            Vector3 point = shown.Value;
            // Hover first, then press and release in separate frames, so the ray is on the button
            // before the press.
            UnityEngine.Host.SetMouse(point, false);
            Step();
            UnityEngine.Host.SetMouse(point, true);
            Step();
            UnityEngine.Host.SetMouse(point, false);
            Step();
            // Moving to (-1, -1), off the screen, takes the pointer off the button before the next
            // command.
            UnityEngine.Host.SetMouse(new Vector3(-1f, -1f, 0f), false);
            Step();
            return "clicked " + label;
        }

        // where the camera shows the button (an overlay canvas is in screen pixels): a screen point, or null when it is in a world space canvas out of view
        private static Vector3? ScreenPoint(Selectable target)
        {
            Canvas canvas = target.GetComponentInParent<Canvas>();
            if (canvas == null || canvas.renderMode != RenderMode.WorldSpace)
            {
                // Overlay canvases are in screen pixels, so the rect's centre in world space is
                // already the screen point; r.x and r.y are the lower-left corner relative to the
                // pivot.
                Rect r = ((RectTransform)target.transform).rect;
                return target.transform.TransformPoint(new Vector3(r.x + r.width / 2f, r.y + r.height / 2f, 0f));
            }
            Transform cam = Camera.main.transform;
            // The button in camera space: the inverse camera rotation leaves x right, y up and z
            // forward.
            Vector3 local = Quaternion.Inverse(cam.rotation) * (target.transform.position - cam.position);
            float tan = Mathf.Tan(Camera.main.fieldOfView * Mathf.Deg2Rad / 2f);
            // Pinhole projection with a vertical fieldOfView, so x is also divided by the aspect.
            // With fov 60, aspect 16/9 and width 1600, local (1, 0, 2) gives 0.5 / (0.577 × 1.778)
            // ≈ 0.487, so x = 1.487 / 2 × 1600 ≈ 1190.
            Vector3 point = new Vector3((local.x / local.z / (tan * Camera.main.aspect) + 1f) / 2f * UnityEngine.Screen.width,
                (local.y / local.z / tan + 1f) / 2f * UnityEngine.Screen.height, 0f);
            // Points behind the camera (z ≤ 0) would project mirrored, so they count as out of
            // view, as do points past the screen edges.
            bool inView = local.z > 0f && point.x >= 0f && point.y >= 0f && point.x <= UnityEngine.Screen.width && point.y <= UnityEngine.Screen.height;
            return inView ? point : (Vector3?)null;
        }

        // a finger (mouse) drag from the middle of the screen, over 10 frames
        private void Drag(float dx, float dy)
        {
            // Always starts at the screen centre; "drag 0 0" presses and releases in place, which
            // is a tap.
            Vector3 start = new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f, 0f);
            UnityEngine.Host.SetMouse(start, true);
            Step();
            // Ten equal steps, one per frame: drag 100 0 moves 10 pixels a frame and reaches +100
            // on the tenth.
            for (int i = 1; i <= 10; i++)
            {
                UnityEngine.Host.SetMouse(start + new Vector3(dx, dy, 0f) * (i / 10f), true);
                Step();
            }
            // Released at the end point, then the pointer leaves the screen.
            UnityEngine.Host.SetMouse(start + new Vector3(dx, dy, 0f), false);
            Step();
            UnityEngine.Host.SetMouse(new Vector3(-1f, -1f, 0f), false);
            Step();
        }

        // the phone's sensors (the head pose); in the Editor's flat view the same turn is Alt + mouse move, from the rig's device pose as it is
        private void Head(float yaw, float pitch)
        {
            // The rig's current device pose is the camera's sibling named DevicePose under the
            // camera's parent; without a main camera the pose is taken as zero.
            Transform device = Camera.main == null ? null : Camera.main.transform.parent.Cast<Transform>().FirstOrDefault(t => t.name == "DevicePose");
            Vector3 pose = device != null ? device.eulerAngles : Vector3.zero;
            // The Alt+mouse turn is relative, so the wanted angles become a shortest-way delta
            // from the current pose, each wrapped to -180..180: yaw 350 from pose 10 gives
            // Repeat(520, 360) - 180 = -20. Pitch adds the pose's wrapped x angle, which has the
            // opposite sign to pitch.
            Vector2 delta = new Vector2(Mathf.Repeat(yaw - pose.y + 180f, 360f) - 180f, pitch + Mathf.Repeat(pose.x + 180f, 360f) - 180f);
            head = new Vector2(yaw, pitch);
            // x is negated because a positive pitch looks up, while a positive x rotation in Unity
            // tilts down.
            InputTracking.SetHeadPose(Quaternion.Euler(-pitch, yaw, 0f));
            Vector3 mouse = Input.mousePosition;
            UnityEngine.Host.SetKey(KeyCode.LeftAlt, true);
            // The mouse moves 10 pixels per degree of the delta, starting from where it already
            // is.
            UnityEngine.Host.SetMouse(mouse + new Vector3(delta.x, delta.y, 0f) * 10f, false);
            Step();
            // Alt is released one frame later, so the mouse move is seen with Alt held.
            UnityEngine.Host.SetKey(KeyCode.LeftAlt, false);
            Step();
        }
        #endregion

        #region screen
        private static List<T> Visible<T>() where T : Component
        {
            List<T> result = new List<T>();
            // Roots in instance-ID order instead of FindObjectsOfType's order, so the listing and
            // the choice among same-labelled buttons follow that order.
            foreach (GameObject root in Roots())
            {
                Collect(root.transform, result);
            }
            return result;
        }

        private static IEnumerable<GameObject> Roots()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject)
                .OrderBy(go => go.GetInstanceID());
        }

        private static void Collect<T>(Transform t, List<T> result) where T : Component
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            // Prunes whole branches: inactive objects, near-transparent canvas groups (alpha ≤
            // 0.01) and a zero x or y scale hide every child too.
            if (!t.gameObject.activeInHierarchy || (group != null && group.alpha <= 0.01f) || t.localScale.x == 0f || t.localScale.y == 0f)
            {
                return;
            }
            // An object's own components come before its children's, which gives a depth-first,
            // parent-first order.
            result.AddRange(t.GetComponents<T>());
            foreach (Transform child in t)
            {
                Collect(child, result);
            }
        }

        private static string Label(Selectable s)
        {
            // Order of labels: the first child Text if it has text, else the target graphic's
            // sprite name, else the object name.
            Text text = s.GetComponentInChildren<Text>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                return text.text;
            }
            Image image = s.targetGraphic as Image;
            return image != null && image.sprite != null ? image.sprite.name : s.gameObject.name;
        }

        private static string Size(Texture texture)
        {
            return texture == null ? "none" : texture.width + "x" + texture.height;
        }

        // what the active scene shows: dialogs, texts, buttons, images, the media sphere, the player and hotspots
        public string Screen()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("scene " + SceneManager.GetActiveScene().name + "  time " + Time.time.ToString("0.0", CultureInfo.InvariantCulture));
            string last = null;
            int count = 0;
            // A null is appended as an end marker so the last run of equal lines is flushed by the
            // same code; Describe's nulls are dropped before it.
            foreach (string line in Visible<Component>().Select(Describe).Where(l => l != null).Append(null))
            {
                // Only consecutive equal lines fold: three equal hotspot lines in a row become one
                // line ending "x3".
                if (line == last)
                {
                    count++;
                    continue;
                }
                if (last != null)
                {
                    sb.AppendLine(count > 1 ? last + " x" + count : last);
                }
                last = line;
                count = 1;
            }
            return sb.ToString();
        }

        private static string Describe(Component c)
        {
            // One line per component: texts inside a button and images on a button's own object
            // are skipped because the button line already shows them.
            switch (c)
            {
                case DialogBase dialog:
                    return "dialog " + dialog.gameObject.name;
                case Selectable s:
                    return "button [" + Label(s) + "]" + (s.IsInteractable() ? string.Empty : " (disabled)");
                case Text text:
                    return text.enabled && !string.IsNullOrEmpty(text.text) && text.GetComponentInParent<Selectable>() == null ? "text \"" + text.text + "\"" : null;
                case Image image:
                    return image.enabled && image.sprite != null && image.GetComponent<Selectable>() == null ? "image " + image.gameObject.name + " " + image.sprite.name + " " + Size(image.sprite.texture) : null;
                case RawImage raw:
                    return raw.enabled && raw.texture != null ? "image " + raw.gameObject.name + " " + Size(raw.texture) : null;
                case MeshRenderer renderer:
                    Texture tex = renderer.enabled ? renderer.sharedMaterial?.mainTexture : null;
                    return tex != null ? "sphere " + renderer.gameObject.name + " " + Size(tex) : null;
                case PlaybackControllerBase player:
                    // Times are kept in milliseconds and shown in seconds; the state is the first
                    // that holds of error, end, playing and ready (shown as paused), else loading.
                    return string.Format(CultureInfo.InvariantCulture, "player {0:0.0}/{1:0.0}s {2}", player.currentTime / 1000f, player.totalDuration / 1000f,
                        player.hasError ? "error" : player.isEnd ? "end" : player.isPlaying ? "playing" : player.isPlayReady ? "paused" : "loading");
                case HotspotElementBase hotspot:
                    return "hotspot " + hotspot.elementType + " \"" + hotspot.model?.label + "\"" + (hotspot.contentActivated ? " (open)" : string.Empty);
                default:
                    return null;
            }
        }
        #endregion
    }
}
