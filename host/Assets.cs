/*
 * Builds in code every prefab and resource the scenes look for. The constructor reads the settings
 * and localization text from the resource folder, registers resources under the names
 * Resources.Load uses, and assembles dialogs, menu cards, the dynamic UI, hotspots, camera rigs,
 * the hand controller and media meshes out of GameObjects and components. Component fields are
 * filled through the static Wiring helpers, chiefly Add and Set, which take alternating field
 * names and values. Prefabs made by one builder are passed as field values into others, so each
 * builder returns the component the consumer's field expects. Public fields keep the pieces that
 * the scenes pick up.
 */
using System.Collections.Generic;
using System.IO;
using GalvaRio.CustomInput;
using GalvaRio.CustomInput.Wrapper;
using GalvaRio.Network;
using GalvaRio.Localization;
using PanoramaVideoDemo;
using PanoramaVideoDemo.InputSystem;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz;
using PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;
using PanoramaVideoDemo.MediaMesh;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.ScenePrepare;
using PanoramaVideoDemo.UI;
using PanoramaVideoDemo.UI.DynamicUI;
using PanoramaVideoDemo.UserSetting;
using PanoramaVideoDemo.VRCamera;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player360.Host.Wiring;

namespace Player360.Host
{
    // The project's assets: prefabs (kept outside every scene until instantiated) and what Resources.Load finds.
    public class Assets
    {
        public SimpleDialog simpleDialog;
        public DownloadDialogScript downloadDialog;
        public CameraDefineAsset cameraDefine;
        public NodeControllerDefineAsset controllerDefine;
        public GameObject eventSystem;
        public MediaMeshAsset mediaMesh;
        public VideoClip[] testClips;
        /// <summary>
        /// Field initializers run before the constructor body, so these two textures are loaded
        /// first.
        /// </summary>
        public Texture2D splashTexture = Texture("splash"), multiHubTexture = Texture("multiHub");

        /// <summary>
        /// A button prefab with its own Image as target graphic, a HubName text and an Icon raw
        /// image fed by a streamer.
        /// </summary>
        public Button hubButton;

        public Assets(string resourceFolder, int port, string appSettingFile = null)
        {
            // AppSetting.json unless the caller names another file in the same folder.
            TextAsset appSetting = ReadText(resourceFolder, appSettingFile ?? "AppSetting.json");
            // For any other port, the default local server address in the settings text is
            // rewritten to that port, and the new asset is named AppSetting even when another file
            // was read.
            if (port != 8360)
            {
                appSetting = new TextAsset(appSetting.text.Replace("127.0.0.1:8360", "127.0.0.1:" + port)) { name = "AppSetting" };
            }
            appSettingText = appSetting;
            hubDefaultSettingText = ReadText(resourceFolder, "HubDefaultSetting.json");

            // Only English is offered: the list holds en-US alone and its text asset is registered
            // under Localization/ with the same code.
            LocalizationAvailableList list = ScriptableObject.CreateInstance<LocalizationAvailableList>();
            list.availableLanCodeList = new List<string> { "en-US" };
            UnityEngine.Host.RegisterResource("Localization/LocalizationList", list);
            LocalizationAsset english = ScriptableObject.CreateInstance<LocalizationAsset>();
            english.baseText = ReadText(resourceFolder, "Localization/en-US.json");
            UnityEngine.Host.RegisterResource("Localization/en-US", english);

            // The default button sprites are set by field name; defaultSound is explicitly set to
            // null.
            DefaultMediaAssetContainer media = ScriptableObject.CreateInstance<DefaultMediaAssetContainer>();
            Set(media, "defaultBackSprite", Sprite("back"), "defaultPreviousSprite", Sprite("previous"), "defaultNextSprite", Sprite("forward"),
                "defaultHomeSprite", Sprite("home"), "defaultPlaySprite", Sprite("play"), "defaultPauseSprite", Sprite("pause"),
                "backToHubSelectorSprite", Sprite("backToHubSelector"), "debugRefreshSprite", Sprite("debugRefresh"), "defaultSound", null);
            UnityEngine.Host.RegisterResource("DefaultMediaAsset", media);

            AppFeatureAsset features = ScriptableObject.CreateInstance<AppFeatureAsset>();
            // Parallel arrays: the feature name at index i is served by the prefab at index i, so
            // the two orders must match.
            Set(features, "keys", new object[] { "SceneMenuManager", "DynamicUIManager", "SceneMediaInteractive", "SceneAudioFBPlayer" },
                "elements", new object[] { MenuManager().gameObject, DynamicUI().gameObject, MediaInteractive().gameObject, SpatialAudio().gameObject });
            UnityEngine.Host.RegisterResource("FeatureAssetCollection", features);

            // Both dialogs come from the one Dialog builder; only the download dialog gets the
            // extra file size text.
            simpleDialog = Dialog<SimpleDialog>("SimpleDialog", "questionText", "buttonOK", "buttonCancel", "buttonOKText", "buttonCancelText");
            hubButton = HubButton();
            downloadDialog = Dialog<DownloadDialogScript>("DownloadDialog", "mainQuestionText", "buttonDownload", "buttonStream", "buttonDownloadText", "buttonStreamText", "fileSizeShowText");

            cameraDefine = ScriptableObject.CreateInstance<CameraDefineAsset>();
            // Both head-tracked rigs are built with cardboard: true and the NoVR rig with false,
            // which decides their trackers and behaviours in CameraRig.
            Set(cameraDefine, "cardboardCameraPrefab", CameraRig("CardboardCamera", true), "unityCameraPrefab", CameraRig("UnityCamera", true),
                "noVRCameraPrefab", CameraRig("NoVRCamera", false));
            controllerDefine = ScriptableObject.CreateInstance<NodeControllerDefineAsset>();
            GameObject controller = Controller();
            // One controller group: the same controller prefab fills both hand slots, right hand
            // then left, in the order of nodeList.
            Set(controllerDefine, "controllerGroupList", new List<NodeControllerDefineAsset.NodeControllerGroup> { new NodeControllerDefineAsset.NodeControllerGroup {
                xrSystemType = XRSystemType.GoogleVR, controllerType = XRControllerDeviceType.None, nodeObjectList = new List<GameObject> { controller, controller },
                nodeList = new List<UnityEngine.XR.XRNode> { UnityEngine.XR.XRNode.RightHand, UnityEngine.XR.XRNode.LeftHand } } });
            eventSystem = Prefab("EventSystem");
            Add<EventSystem>(eventSystem);
            Add<EventSystemThresholdSetter>(eventSystem, "thresholdInch", 0.06f);

            // Four view types, two meshes: sphere, v_Sphere and v_Sphere_Stereo share the
            // MediaSphere prefab, and cube gets MediaCube.
            mediaMesh = ScriptableObject.CreateInstance<MediaMeshAsset>();
            MediaMeshController sphere = MediaMesh("MediaSphere"), cube = MediaMesh("MediaCube");
            Set(mediaMesh, "keys", new object[] { SceneViewType.sphere, SceneViewType.cube, SceneViewType.v_Sphere, SceneViewType.v_Sphere_Stereo },
                "elements", new object[] { sphere, cube, sphere, sphere });
            // Four sample clips, each an .mp4 file found through SampleVideo.
            testClips = new VideoClip[] { Clip("video-103_4k"), Clip("video-103"), Clip("video-103_fhd"), Clip("video-103_hd") };
        }

        /// <summary>
        /// Assigned in the constructor; the settings text may carry a rewritten port.
        /// </summary>
        public TextAsset appSettingText, hubDefaultSettingText;

        private static TextAsset ReadText(string folder, string file)
        {
            // The asset's name is the file name without folder or extension:
            // Localization/en-US.json gives en-US.
            return new TextAsset(File.ReadAllText(Path.Combine(folder, file))) { name = Path.GetFileNameWithoutExtension(file) };
        }

        // a video file of the sample content, for the scenes' test videos (the prepare scene's compatibility test, the stereo scene's flip test)
        public static string SampleVideo(string name)
        {
            // Resolved next to the running binaries, not inside any data folder passed to App.
            return Path.Combine(System.AppContext.BaseDirectory, "data", "media", name + ".mp4");
        }

        private static VideoClip Clip(string name)
        {
            return new VideoClip(SampleVideo(name));
        }

        public static GameObject Prefab(string name, bool rect = true)
        {
            // rect false leaves a plain Transform for 3D prefabs; UI prefabs get a RectTransform.
            GameObject go = UnityEngine.Host.CreatePrefab(name);
            if (rect)
            {
                go.AddComponent<RectTransform>();
            }
            return go;
        }

        #region UI prefabs
        private T Dialog<T>(string name, string question, string ok, string cancel, string okText, string cancelText, string sizeText = null) where T : DialogBase
        {
            GameObject root = Prefab(name);
            Add<CanvasGroup>(root);
            DialogOnOffAnim anim = Add<DialogOnOffAnim>(root);
            Text questionText = Text("Question", root.transform);
            // Only a caller passing sizeText gets a FileSize text; the others get null and no Set
            // call.
            Text size = sizeText == null ? null : Text("FileSize", root.transform);
            Button okButton = Button("OK", root.transform, out Text okLabel);
            Button cancelButton = Button("Cancel", root.transform, out Text cancelLabel);
            ((RectTransform)root.transform).sizeDelta = new Vector2(400f, 200f); // the two answers side by side below the question
            Anchor((RectTransform)okButton.transform, 0f, 0f);
            Anchor((RectTransform)cancelButton.transform, 1f, 0f);
            // The field names come from the caller because the two dialog types name their
            // question and buttons differently.
            T dialog = Add<T>(root, "onOffAnim", anim, question, questionText, ok, okButton, cancel, cancelButton,
                okText, okLabel, cancelText, cancelLabel);
            return sizeText == null ? dialog : Set(dialog, sizeText, size);
        }

        private Button HubButton()
        {
            GameObject root = Prefab("HubButton");
            Button button = Add<Button>(root);
            button.targetGraphic = Add<Image>(root);
            Text("HubName", root.transform);
            RawImage icon = Add<RawImage>(Rect("Icon", root.transform).gameObject);
            // The streamer's targetImage is the same RawImage it sits on.
            Add<StreamerUIRawImage>(icon.gameObject, "targetImage", icon);
            return button;
        }

        private MenuMediaListManager MenuManager()
        {
            GameObject root = Prefab("SceneMenu");
            Canvas canvas = Canvas("MenuCanvas", root.transform, RenderMode.WorldSpace);
            // In the root's local space: 1.5 below the origin and 2.6 in front.
            canvas.transform.localPosition = new Vector3(0f, -1.5f, 2.6f);
            Add<CanvasGroup>(root);
            RectTransform content = Rect("Content", canvas.transform);
            // One horizontal row of cards on a curve of radius 4, 420 apart, each card turned
            // toward the view centre.
            Add<CurvedLayout>(content.gameObject, "enableCurve", true, "curveRadius", 4f, "m_layoutMode", UILayoutMode.Horizontal, "itemXDistance", 420,
                "itemYDistance", 320, "maxRows", 1, "lookatViewCenter", true, "itemLookAtCenter", true);
            // A card prefab is built here; MenuBox builds a separate one of its own.
            return Add<MenuMediaListManager>(root, "contentPanel", content, "videoItemPrefab", MenuCard(),
                "onOffAnim", Add<SimpleCanvasGroupAnimation>(root, "switchInteractable", true));
        }

        private MenuMediaItem MenuCard()
        {
            Transform card = Prefab("MenuCard").transform;
            Add<GalvaRio.ExComponent.ObjectInfo>(card.gameObject);
            RawImage background = Add<RawImage>(Rect("Background", card).gameObject);
            // Local helper: every group is a RectTransform child of the card.
            Transform Group(string name) { return Rect(name, card); }
            Transform delete = Group("DeleteGroup"), size = Group("FileSizeGroup"), ready = Group("DownloadReadyGroup"), play = Group("PlayReadyGroup");
            // Download and streaming buttons sit inside the ready group, so hiding that group
            // hides both.
            Transform downloading = Group("DownloadingGroup"), download = Rect("DownloadButtonGroup", ready), stream = Rect("StreamingButtonGroup", ready);
            // Download starts with an empty label; its Text is handed to the item as
            // downloadButtonText.
            Button downloadButton = WorldButton("Download", download, string.Empty), playButton = WorldButton("Play", play, "Play");
            Button streamButton = WorldButton("Stream", stream, "Stream");
            Add<LocalizableText>(streamButton.GetComponentInChildren<Text>().gameObject, "translateKey", "Menu_Streaming");
            // Download and Stream sit side by side, 90 apart, 50 below the card's centre; Delete
            // sits up and to the right.
            download.localPosition = new Vector3(-45f, -50f, 0f); stream.localPosition = new Vector3(45f, -50f, 0f); delete.localPosition = new Vector3(60f, 55f, 0f);
            play.localPosition = downloading.localPosition = new Vector3(0f, -50f, 0f);
            // Field names are passed as strings, so each must match the component's field name
            // character for character, spelling included.
            MenuMediaItem item = Add<MenuMediaItem>(card.gameObject, "titleText", Text("Title", card), "descriptionText", Text("Description", card),
                "backgroundImage", background, "backgroundImageStreamer", Add<StreamerUIRawImage>(background.gameObject, "targetImage", background),
                "deleteGroup", delete.gameObject, "deleteButton", WorldButton("Delete", delete, "Delete"),
                "fileSizeGroup", size.gameObject, "playReadyGroup", play.gameObject, "downloadReadyGroup", ready.gameObject,
                "downloadingGroup", downloading.gameObject, "loadingGroup", Image("Loading", card, Sprite("loading")).gameObject,
                "downloadButtonGO", download.gameObject, "downloadButton", downloadButton, "downloadButtonText", downloadButton.GetComponentInChildren<Text>(),
                "downloadButtonRayInputReaction", downloadButton.GetComponent<RayInputReaction>(),
                "streamingButtonGO", stream.gameObject, "streamingButton", streamButton,
                "totalDataSizeText", Text("TotalSize", size), "progressBarPercent", Rect("ProgressFill", downloading),
                "percentText", Text("Percent", downloading), "cancalLoadButton", WorldButton("CancelLoad", downloading, "Cancel"),
                "downloadedDataSizeText", Text("DownloadedSize", downloading),
                "playButton", playButton, "playButtonRayInputReaction", playButton.GetComponent<RayInputReaction>());
            // true includes inactive children, so every button built above is resized.
            foreach (Button button in card.GetComponentsInChildren<Button>(true))
            {
                ((RectTransform)button.transform).sizeDelta = new Vector2(80f, 36f); // small buttons: the cards of a menu page sit 200 apart
            }
            return item;
        }

        private DynamicSceneUIManager DynamicUI()
        {
            GameObject root = Prefab("DynamicUI");
            Canvas overlayCanvas = Canvas("OverlayUI", root.transform, RenderMode.ScreenSpaceOverlay);
            Transform o = overlayCanvas.transform;
            // Local helper: a 200×100 area anchored at (x, y) on the overlay canvas that lays its
            // controls out in a grid.
            RectTransform Area(string name, float x, float y)
            {
                RectTransform area = Anchor(Rect(name, o), x, y);
                area.sizeDelta = new Vector2(200f, 100f); // an area's two controls side by side
                Add<GridLayoutGroup>(area.gameObject);
                return area;
            }
            // The overlay container gets its own stall indicator and user message prefabs; the VR
            // container below builds another pair.
            DynamicUIContainerScreenOverlay overlay = Add<DynamicUIContainerScreenOverlay>(o.gameObject,
                "simpleCommandButtonPrefab", ControlButton<DynamicUIElementControlButton>("ControlButton"),
                "onScreenPlayPausePrefab", PlayPauseOverlay(), "playerStallIndicatorPrefab", StallIndicator(), "userMessagePrefab", UserMessage(),
                "overlayCanvas", overlayCanvas, "areaTopLeftRT", Area("TopLeft", 0f, 1f), "areaTopRightRT", Area("TopRight", 1f, 1f),
                "areaTopCenterRT", Area("TopCenter", 0.5f, 1f), "areaBottomLeftRT", Area("BottomLeft", 0f, 0f),
                "areaBottomCenterRT", Area("BottomCenter", 0.5f, 0f), "areaMiddleRT", Rect("Middle", o), "areaMiddleSmallRT", Rect("MiddleSmall", o),
                "userMessageArea", Anchor(Rect("UserMessage", o), 0.5f, 0.1f), "debugText", Set(Anchor((RectTransform)Text("DebugText", o).transform, 1f, 0f).GetComponent<Text>(), "m_RaycastTarget", false));
            // the VR bar: below and in front of the user, facing them; it turns after the head and holds still while gazed at
            GameObject vrRoot = Go("VRUI", root.transform);
            // The VR root starts inactive, so only the overlay UI is active until something turns
            // it on.
            vrRoot.SetActive(false);
            Canvas vrCanvas = Canvas("VRCanvas", vrRoot.transform, RenderMode.WorldSpace);
            Transform v = vrCanvas.transform;
            // 1.6 below and 1.35 in front of the root, tilted 50 degrees about x.
            v.localPosition = new Vector3(0f, -1.6f, 1.35f);
            v.localEulerAngles = new Vector3(50f, 0f, 0f);
            Image focusFrame = Image("FocusFrame", v);
            // The frame and the bar get the same 480×80 size and keep their default positions, so
            // the frame covers the bar.
            RectTransform bar = Rect("BottomBar", v);
            ((RectTransform)focusFrame.transform).sizeDelta = bar.sizeDelta = new Vector2(480f, 80f);
            Add<GridLayoutGroup>(bar.gameObject).cellSize = new Vector2(80f, 80f);
            FollowCameraUI follower = Add<FollowCameraUI>(vrRoot, "followY", true, "flowArea", 30f);
            DynamicUIContainerVRFocusLock focusLock = Add<DynamicUIContainerVRFocusLock>(vrRoot, "follower", follower,
                "canvasGroupAnime", Add<SimpleCanvasGroupAnimation>(Add<CanvasGroup>(focusFrame.gameObject).gameObject));
            Add<UIColliderSetter>(focusFrame.gameObject);
            RayInputReaction focus = Add<RayInputReaction>(focusFrame.gameObject, "lowPriority", true);
            // The frame's ray enter and leave events switch the focus lock on and off.
            focus.onRayInEvent.AddListener(focusLock.FocusOn);
            focus.onRayOutEvent.AddListener(focusLock.FocusOff);
            // Two VR button prefabs, plain command and play/pause, both pressable by gaze or
            // pointer through ControlButton.
            DynamicUIElementBase vrButton = ControlButton<DynamicUIElementControlButton>("VRControlButton");
            DynamicUIElementBase vrPlayPause = ControlButton<DynamicUIElementPlayPauseButton>("VRPlayPauseButton");
            // All three canvas slots point to the one VR canvas.
            DynamicUIContainerVR vr = Add<DynamicUIContainerVR>(vrRoot,
                "simpleCommandButtonPrefab", vrButton, "playPauseButtonPrefab", vrPlayPause,
                "playerStallIndicatorPrefab", StallIndicator(), "userMessagePrefab", UserMessage(),
                "visualAreaCanvas", vrCanvas, "bottomBarCanvas", vrCanvas, "topBarCanvas", vrCanvas,
                "visualAreaBottomRightCornerRT", Rect("BottomRightCorner", v), "bottomBarRT", bar, "topBarRT", Rect("TopBar", v),
                "userMessageArea", Rect("UserMessage", v), "debugText", Text("DebugText", v));
            // The manager gets both containers; this root is the DynamicUI prefab listed among the
            // features.
            return Add<DynamicSceneUIManager>(root, "overlayContainer", overlay, "vrContainer", vr);
        }

        private T ControlButton<T>(string name) where T : DynamicUIElementBase
        {
            GameObject root = Prefab(name);
            Image image = Add<Image>(root);
            Button button = Add<Button>(root);
            button.targetGraphic = image;
            // The ray wiring lets the same button be pressed by gaze or pointer, as the VR bar
            // needs.
            RayButton(button);
            return Add<T>(root, "buttonImage", image, "actionButton", button);
        }

        private DynamicUIElementPlayPauseOverlay PlayPauseOverlay()
        {
            GameObject root = Prefab("PlayPauseOverlay");
            // Raw screen input goes on the root; the centre image does not catch raycasts, so it
            // does not block taps on the screen.
            return Add<DynamicUIElementPlayPauseOverlay>(root, "rawInputReaction", Add<RawScreenInputReaction>(root),
                "centerImage", Set(Image("CenterImage", root.transform), "m_RaycastTarget", false));
        }

        private DynamicUIElementStreamingStallIndicator StallIndicator()
        {
            GameObject root = Prefab("StallIndicator");
            return Add<DynamicUIElementStreamingStallIndicator>(root, "indicator", Image("LoadingCircle", root.transform, Sprite("loading")).gameObject);
        }

        private DynamicUIElementUserMessage UserMessage()
        {
            GameObject root = Prefab("UserMessage");
            RectTransform box = Rect("Box", root.transform);
            CanvasGroup group = Add<CanvasGroup>(box.gameObject);
            group.blocksRaycasts = false; // a message does not catch the pointer
            return Add<DynamicUIElementUserMessage>(root, "msgTextComponent", Text("Message", box), "boxTransform", box, "canvasGroup", group);
        }
        #endregion

        #region media interaction prefabs
        private MIManager MediaInteractive()
        {
            // rect false: the manager's root is a plain 3D transform.
            GameObject root = Prefab("MediaInteractive", false);
            MIDefineObject define = ScriptableObject.CreateInstance<MIDefineObject>();
            InteractiveTriggerUIView trigger = TriggerIcon();
            AudioPointController audio = AudioPoint();
            // Keys and elements are added in step, so index i of one matches index i of the other.
            List<object> keys = new List<object>(), elements = new List<object>();
            // Local helper: builds the hotspot prefab for a key, wires the common fields, then the
            // type's own pairs, and records the key with the component.
            void Hotspot<T>(string key, params object[] fields) where T : HotspotElementBase
            {
                GameObject go = Prefab("Hotspot_" + key);
                Add<SimpleLookAtUser>(go, "lockXRotation", true); // the marker and its box face the viewer, upright
                Canvas canvas = Canvas("Canvas", go.transform, RenderMode.WorldSpace);
                // Only the menu hotspot uses MenuOnOffAnim, on the same root as its new
                // CanvasGroup; every other hotspot uses HotspotOnOffAnimation.
                HotspotOnOffAnimation switcher = key == nameof(HotspotType.menu) ? Add<MenuOnOffAnim>(Add<CanvasGroup>(go).gameObject) : Add<HotspotOnOffAnimation>(go);
                // Set applies the caller's extra pairs to the component Add has just wired with
                // the common ones.
                Set(Add<T>(go, "canvas", canvas, "parentContainer", canvas.transform, "contentSwitcher", switcher, "triggerIconPrefab", trigger), fields);
                Add<GalvaRio.ExComponent.ObjectInfo>(go);
                keys.Add(key);
                elements.Add(go.GetComponent<T>());
            }
            // Keys are enum member names where they exist; textBox and audio are plain strings.
            Hotspot<Hotspot_ImageBoxUI>(nameof(HotspotType.imageBox), "imageBoxUIPrefab", ImageBox(), "audioPointPrefab", audio);
            Hotspot<Hotspot_VideoBoxUI>(nameof(HotspotType.videoBox), "videoBoxUIPrefab", VideoBox());
            Hotspot<Hotspot_SceneLinkMarkUI>(nameof(HotspotType.mediaLink));
            Hotspot<Hotspot_MenuUIManager>(nameof(HotspotType.menu), "menuBoxUIPrefab", MenuBox());
            Hotspot<Hotspot_QuizBoxUI>(nameof(HotspotType.quiz), "quizBoxUIPrefab", QuizBox(), "audioPointPrefab", audio);
            Hotspot<Hotspot_SettingBoxUI>(nameof(HotspotType.settings), "settingPanelPrefab", SettingPanel());
            Hotspot<Hotspot_WebLinkBoxUI>(nameof(HotspotType.externalLink), "weblinkBoxUIPrefab", WeblinkBox());
            // One AudioPoint prefab serves the image, quiz, text and audio hotspots.
            Hotspot<Hotspot_TextBoxUI>("textBox", "textBoxUIPrefab", TextBox(), "audioPointPrefab", audio);
            Hotspot<Hotspot_AudioMarkUI>("audio", "audioPointPrefab", audio);
            GameObject marker = Prefab("MarkerImage");
            Add<SimpleLookAtUser>(marker, "lockXRotation", true);
            // The marker image does not take the trigger prefab as a field; a copy of it is
            // instantiated into the marker's own canvas.
            InteractiveTriggerUIView markerView = UnityEngine.Object.Instantiate(trigger, Canvas("Canvas", marker.transform, RenderMode.WorldSpace).transform);
            keys.Add(nameof(SimpleMarkerType.markerImage));
            elements.Add(Add<MarkerImage>(marker, "markerView", markerView));
            GameObject watermark = Prefab("MarkerText");
            Add<SimpleLookAtUser>(watermark, "lockXRotation", true);
            keys.Add(nameof(SimpleMarkerType.markerText));
            elements.Add(Add<MarkerText>(watermark, "markerText", Text("Text", Canvas("Canvas", watermark.transform, RenderMode.WorldSpace).transform)));
            Set(define, "keys", keys.ToArray(), "elements", elements.ToArray());
            // simpleSwitchAnim is explicitly null; the define object carries the key-to-element
            // table.
            return Add<MIManager>(root, "preDefinedElementsObject", define, "parentContainer", root.transform, "simpleSwitchAnim", null);
        }

        private InteractiveTriggerUIView TriggerIcon()
        {
            GameObject root = Prefab("InteractiveTrigger");
            Button button = WorldButton("FeatureButton", root.transform, null);
            RayInputReaction reaction = button.GetComponent<RayInputReaction>();
            RawImage icon = Add<RawImage>(Rect("Icon", button.transform).gameObject);
            // The reaction and the collider are the ones WorldButton added to the feature button.
            return Add<InteractiveTriggerUIView>(root, "labelText", Text("Label", button.transform), "defaultTexture", Texture("hotspotIcon"),
                "featureButton", button, "featureButtonInputReaction", reaction,
                "featureButtonGraphic", icon, "featureButtonImageStreamer", Add<StreamerUIRawImage>(icon.gameObject, "targetImage", icon),
                "featureButtonCollider", button.GetComponent<BoxCollider>());
        }

        // a button in the 3D view: the gaze (after the gaze time) or a pointer ray presses it (collider sized to the rect, ray events wired to the button)
        private static Button WorldButton(string name, Transform parent, string label)
        {
            Button button = Button(name, parent, label);
            RayButton(button);
            return button;
        }

        private static RayInputReaction RayButton(Button button)
        {
            Add<UIColliderSetter>(button.gameObject);
            ButtonWrapper wrapper = Add<ButtonWrapper>(button.gameObject);
            RayInputReaction reaction = Add<RayInputReaction>(button.gameObject, "gazeDelayClickConfirm", true);
            // Enter, exit, down and up are forwarded to the wrapper; only the confirm event
            // reaches Click.
            reaction.onRayInEvent.AddListener(wrapper.Enter);
            reaction.onRayOutEvent.AddListener(wrapper.Exit);
            reaction.onRayDownEvent.AddListener(wrapper.Down);
            reaction.onRayUpEvent.AddListener(wrapper.Up);
            reaction.onConfirmEvent.AddListener(wrapper.Click);
            return reaction;
        }

        private AudioPointController AudioPoint()
        {
            GameObject root = Prefab("AudioPoint", false);
            return Add<AudioPointController>(root, "spotAudioSource", Add<AudioSource>(root));
        }

        /// <summary>
        /// The common frame of every box view: a root prefab and a Close world button; the caller
        /// adds its content under box.
        /// </summary>
        private T Box<T>(string name, out Transform box) where T : BaseBoxUIView
        {
            GameObject root = Prefab(name);
            box = root.transform;
            RectTransform close = (RectTransform)WorldButton("Close", box, "Close").transform;
            close.anchorMin = close.anchorMax = new Vector2(1f, 1f); // at the box's top-right corner
            return Add<T>(root, "closeButton", close.GetComponent<Button>(), "boxRectTransform", (RectTransform)box);
        }

        private ImageBoxUIView ImageBox()
        {
            ImageBoxUIView view = Box<ImageBoxUIView>("ImageBox", out Transform box);
            RawImage image = Add<RawImage>(Rect("Image", box).gameObject);
            return Set(view, "image", image, "imageStreamer", Add<StreamerUIRawImage>(image.gameObject, "targetImage", image));
        }

        private TextBoxUIView TextBox()
        {
            TextBoxUIView view = Box<TextBoxUIView>("TextBox", out Transform box);
            return Set(view, "textBackground", Image("Background", box), "titleText", Text("Title", box), "contentText", Text("Content", box));
        }

        private VideoBoxUIView VideoBox()
        {
            VideoBoxUIView view = Box<VideoBoxUIView>("VideoBox", out Transform box);
            GameObject player = Go("Player", box);
            // The video box gets its own media player and audio source on a Player child.
            return Set(view, "player", Add<MediaPlayer>(player), "audioSource", Add<AudioSource>(player));
        }

        private WeblinkBoxUIView WeblinkBox()
        {
            WeblinkBoxUIView view = Box<WeblinkBoxUIView>("WeblinkBox", out Transform box);
            RectTransform open = (RectTransform)WorldButton("OpenLink", box, "Open link").transform;
            open.anchorMin = open.anchorMax = new Vector2(0.5f, 0f); // below the link's title and the icon
            open.anchoredPosition = new Vector2(0f, -80f);
            // The link box also gets its own world-space sub canvas.
            return Set(view, "openLinkButton", open.GetComponent<Button>(), "subCanvas", Canvas("SubCanvas", box, RenderMode.WorldSpace));
        }

        private QuizBoxUIView QuizBox()
        {
            QuizBoxUIView view = Box<QuizBoxUIView>("QuizBox", out Transform box);
            RectTransform grid = Rect("Answers", box);
            grid.anchoredPosition = new Vector2(0f, -160f); // the answers sit below the question
            List<object> answers = new List<object>();
            // Six answer slots are built in advance, each with a ray-pressable button, a text and
            // the button's graphic as its answer image.
            for (int i = 0; i < 6; i++)
            {
                Transform a = Rect("Answer" + (i + 1), grid);
                Button button = Button("AnswerButton", a);
                RayButton(button);
                answers.Add(Add<QuizBoxUIAnswer>(a.gameObject, "answerButton", button, "answerButtonCollider", button.GetComponent<BoxCollider>(),
                    "answerText", Text("AnswerText", button.transform), "answerImage", button.targetGraphic));
            }
            // answerScripts gets the answers in order, Answer1 to Answer6.
            return Set(view, "questionText", Text("Question", box), "questionTextBackground", Image("QuestionBackground", box),
                "questionContainer", Rect("QuestionContainer", box), "answerGridLayoutGroup", Add<GridLayoutGroup>(grid.gameObject),
                "answerScripts", answers.ToArray(), "answerCanvasGroup", Add<CanvasGroup>(grid.gameObject));
        }

        private UserSettingPanel SettingPanel()
        {
            GameObject root = Prefab("SettingPanel");
            Transform panel = Canvas("Canvas", root.transform, RenderMode.WorldSpace).transform; // the hotspot places the panel outside its canvas
            // Local helper: a 180×40 toggle on an Image at height y, confirmed by gaze or ray
            // through a ToggleWrapper.
            Toggle Option(string name, float y)
            {
                Toggle toggle = Add<Toggle>(Image(name, panel).gameObject);
                ((RectTransform)toggle.transform).anchoredPosition = new Vector2(0f, y);
                ((RectTransform)toggle.transform).sizeDelta = new Vector2(180f, 40f);
                Add<UIColliderSetter>(toggle.gameObject);
                Add<RayInputReaction>(toggle.gameObject, "gazeDelayClickConfirm", true).onConfirmEvent.AddListener(Add<ToggleWrapper>(toggle.gameObject).Click);
                return toggle;
            }
            // Local helper: a 100×40 link button in the row at -200, at horizontal offset x.
            Button Link(string name, string label, float x)
            {
                RectTransform link = (RectTransform)WorldButton(name, panel, label).transform;
                link.anchoredPosition = new Vector2(x, -200f);
                link.sizeDelta = new Vector2(100f, 40f);
                return link.GetComponent<Button>();
            }
            // Close sits at (150, 150) from its anchor, up and to the right.
            RectTransform close = (RectTransform)WorldButton("Close", panel, "Close").transform;
            close.anchoredPosition = new Vector2(150f, 150f);
            // the toggles above and below the hotspot's centre (the press or gaze that opens the panel meets none of them), the links below them
            return Add<UserSettingPanel>(root, "closeButton", close.GetComponent<Button>(), "controllerToggle", Option("Controller", 140f),
                "downloadAllToggle", Option("DownloadAll", 90f), "googleAnalyticToggle", Option("Analytics", -90f), "streamingToggle", Option("Streaming", -140f),
                "dataPolicyButton", Link("DataPolicy", "Data policy", -110f), "cookieNoticeButton", Link("CookieNotice", "Cookie notice", 0f),
                "imprintButton", Link("Imprint", "Imprint", 110f));
        }

        private MenuBoxUIView MenuBox()
        {
            MenuBoxUIView view = Box<MenuBoxUIView>("MenuBox", out Transform box);
            GameObject page = Prefab("MenuPage");
            Add<CurvedLayout>(page, "m_layoutMode", UILayoutMode.Grid, "itemXDistance", 200, "itemYDistance", 160, "maxRows", 2); // the page's cards in a centred grid of at most two rows (six: two of three)
            // The page item wraps the page's RectTransform and its own CanvasGroup.
            UIPageItem pageItem = Add<UIPageItem>(page, "rectTransform", page.transform, "canvasGroup", Add<CanvasGroup>(page));
            GameObject slider = Prefab("PagingSlider");
            Button next = WorldButton("Next", slider.transform, ">"), previous = WorldButton("Previous", slider.transform, "<");
            ((RectTransform)next.transform).anchoredPosition = new Vector2(150f, 0f); // on both sides of the page indicators
            ((RectTransform)previous.transform).anchoredPosition = new Vector2(-150f, 0f);
            // Page indicators are spawned from a PageIndicator image prefab under the Indicators
            // rect.
            Add<UIPagingSlider>(slider, "nextButton", next, "previousButton", previous,
                "pageIndicatorPrefab", Add<Image>(Prefab("PageIndicator")), "pageIndicatorGroup", Rect("Indicators", slider.transform));
            RectTransform pages = Rect("Pages", box);
            UIPagingManager paging = Add<UIPagingManager>(pages.gameObject, "parent", pages, "sourceLeft", Rect("Left", box), "sourceRight", Rect("Right", box),
                "smoothTime", 0.15f);
            // The box's card prefab is a second MenuCard, separate from the scene menu's; the
            // slider sits 300 below.
            return Set(view, "contentPagePrefab", pageItem, "contentPagingManager", paging, "contentPagingSliderPrefab", slider.GetComponent<UIPagingSlider>(),
                "sliderRelativePosition", new Vector3(0, -300, 0), "sceneItemPrefab", MenuCard());
        }

        private FBSpatialAudioFollowController SpatialAudio()
        {
            GameObject root = Prefab("SpatialAudio", false);
            return Add<FBSpatialAudioFollowController>(root, "fbSpatialPlayer", Add<TBE.SpatDecoderFile>(root));
        }
        #endregion

        #region camera rig and media mesh
        /// <summary>
        /// The rig's pose transforms, the camera with screen and gaze input children, and a
        /// behaviour picked by the cardboard flag and the name.
        /// </summary>
        private CameraContainer CameraRig(string name, bool cardboard)
        {
            GameObject root = Prefab(name, false);
            // App's head command looks up DevicePose by name among the camera's siblings, so it
            // must stay a child of the root, named so.
            Transform devicePose = Go("DevicePose", root.transform).transform, fingerPose = Go("FingerPose", root.transform).transform;
            Transform finalPose = Go("FinalPose", root.transform).transform;
            GameObject camGo = Go("MainCamera", root.transform);
            Camera cam = Add<Camera>(camGo);
            GameObject screenGo = Go("ScreenInput", camGo.transform), gazeGo = Go("GazeInput", camGo.transform);
            // (LayerMask)(-1) sets every bit, so both rays consider all layers.
            ScreenInputDevice screen = Add<ScreenInputDevice>(screenGo, "attachedCamera", cam, "enableTouch", true, "enableMouse", true,
                "includedLayers", (LayerMask)(-1), "rayLength", 100f);
            RayInputDevice gaze = Add<RayInputDevice>(gazeGo, "rayLength", 100f, "includedLayers", (LayerMask)(-1), "enableGazeDelayClick", true);
            FingerHeadTracker finger = Add<FingerHeadTracker>(fingerPose.gameObject, "fingerPose", fingerPose);
            // Screen drags go to the finger tracker on FingerPose.
            RawScreenInputReaction drag = Add<RawScreenInputReaction>(screenGo, "autoBindInputSource", screenGo);
            drag.onRawDragEvent.AddListener(finger.OnRawTouchMoveV2);
            // Turns DevicePose with no extra transforms, which is the Alt+mouse turn App's head
            // command drives.
            Add<SimulateCameraRotation>(root, "cameraTransform", devicePose, "extraTransforms", new object[0]);
            CustomMainCameraBehaviour behaviour;
            if (cardboard)
            {
                DeviceHeadTracker tracker = Add<DeviceHeadTracker>(devicePose.gameObject);
                Add<CombinedHeadTracker>(camGo, "devicePose", devicePose, "fingerPose", fingerPose, "finalPose", finalPose, "headTracker", tracker,
                    "enableFingerControl", true, "enableHardwareHeadTrack", true);
                // Only the rig named CardboardCamera gets the cardboard behaviour with screen
                // input; UnityCamera gets a gaze-only behaviour.
                behaviour = name == "CardboardCamera"
                    ? Add<CardboardMainCameraBehaviour>(camGo, "gazeInput", gaze, "deviceTracker", tracker, "screenInput", screen)
                    : (CustomMainCameraBehaviour)Add<UnityCameraBehaviour>(camGo, "gazeInput", gaze);
                // Both head-tracked rigs get a gaze cursor; the NoVR rig gets none.
                Set(behaviour, "eyeCursorPrefab", EyeCursor());
            }
            else
            {
                behaviour = Add<NoVRMainCameraBehaviour>(camGo, "screenInput", screen);
            }
            // headTrackerTransform is the camera's own transform.
            return Add<CameraContainer>(root, "mainCamera", cam, "customBehaviour", behaviour, "headTrackerTransform", camGo.transform);
        }

        // the gaze cursor: a dot that sits where the gaze ray hits and counts down the gaze click (no animator: the raw timer)
        private static EyeGazeRayCursor EyeCursor()
        {
            GameObject root = Prefab("EyeGazeCursor", false);
            return Add<EyeGazeRayCursor>(root, "cursorIcon", Add<SpriteRenderer>(Go("Icon", root.transform)));
        }

        // a hand controller: its button layout maps the trigger (joystick button 0) to Confirm on its pointer ray
        private static GameObject Controller()
        {
            GameObject root = Prefab("HandController", false);
            KeyInputDevice keys = Add<KeyInputDevice>(root);
            // EyeCursor is called again, so the controller gets its own cursor prefab, separate
            // from the rigs'.
            Add<VRControllerInputCombinerBase>(root, "controllerKeyInput", keys, "controllerKeyReaction", Add<KeyInputReaction>(root, "autoBindInputSource", root),
                "controllerGazeInput", Add<RayInputDevice>("Pointer", root.transform, "rayLength", 100f, "includedLayers", (LayerMask)(-1)),
                "buttonActionLayoutText", new TextAsset("{\"JoystickButton0\": \"Confirm\"}"), "cursorPrefab", EyeCursor());
            return root;
        }

        private MediaMeshController MediaMesh(string name)
        {
            GameObject root = Prefab(name, false);
            // The overlay renderer also carries its on-off animation and a sphere collider.
            MeshRenderer overlay = Renderer("ViewOverlay", root.transform, "overlay");
            OverlaySphereOnOffAnim overlayAnim = Add<OverlaySphereOnOffAnim>(overlay.gameObject, "overlayRenderer", overlay,
                "blockCollider", Add<SphereCollider>(overlay.gameObject));
            // The media mesh, the blocker and the overlay each get their own material name; there
            // are no sub renderers, and there are separate 2D and 3D media materials.
            return Add<MediaMeshController>(root, "mainMediaMeshRenderer", Renderer("MediaMesh", root.transform, "media"),
                "subMediaMeshRendererArray", new MeshRenderer[0], "mediaOverlayRenderer", Renderer("MediaBlocker", root.transform, "blocker"),
                "viewOverlayRenderer", overlay, "viewOverlaySphereOnOffAnim", overlayAnim, "material2D", Material("media2D"), "material3D", Material("media3D"));
        }
        #endregion
    }
}
