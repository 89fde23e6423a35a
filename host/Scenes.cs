/*
 * Builds the GameObject hierarchies of seven named scenes for the engine host. The constructor
 * registers one builder delegate per scene name; builders read the shared Assets when they run,
 * create top-level objects through Root, and wire components with the static Wiring helpers,
 * passing serialized fields as alternating name and value arguments. The image and video scenes
 * share MediaScene, which builds the common canvas, light, open/close animation and script before
 * applying per-scene fields; VideoScene adds a player child on top of that.
 */
using System;
using System.Collections.Generic;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneImage;
using PanoramaVideoDemo.SceneProjectLibrary;
using PanoramaVideoDemo.ScenePrepare;
using PanoramaVideoDemo.SceneSplash;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.UI;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player360.Host.Wiring;

namespace Player360.Host
{
    // The scene files: each builder creates that scene's GameObjects and sets their serialized fields; the engine runs
    // Awake/OnEnable after the builder, root by root in creation order, as when Unity loads the scene.
    public class Scenes
    {
        /// <summary>
        /// Read by the builders only when a scene is built, not at registration.
        /// </summary>
        private readonly Assets assets;

        public Scenes(Assets assets)
        {
            this.assets = assets;
            Register("03SplashSphere", Splash);
            Register("05ProjectLibrary", ProjectLibrary);
            Register("10Prepare", Prepare);
            // Extra name/value pairs given here reach the scene script through MediaScene's params
            // array.
            Register("20ImageScene", () => MediaScene<Image2DSceneScript>("defaultBackgroundTexture", Texture("background")));
            // The stereo material setter gets its own MediaPlayer on a separate object, whose
            // m_VideoPath is a sample video from Assets.
            Register("21ImageStereoScene", () => MediaScene<Image3DSceneScript>("stereoMatSetter", Add<AVProStereoMaterialSetter>("StereoMaterial", null, "testMediaPlayer", Add<MediaPlayer>("FlipTestPlayer", null, "m_VideoPath", Assets.SampleVideo("video-104_hd")))));
            Register("30VideoScene", () => VideoScene<MonoVideoSceneScript>(false));
            Register("31VideoStereoScene", () => VideoScene<StereoVideoSceneScript>(true));
        }

        private static void Register(string name, Action build)
        {
            UnityEngine.Host.RegisterScene(name, build);
        }

        private static GameObject Root(string name)
        {
            // A null parent makes a top-level object, so the order of Root calls sets the order in
            // which roots are started.
            return Go(name, null);
        }

        private Canvas OverlayCanvas(string name)
        {
            // The canvas sits on a child of the new root; callers reach that root through
            // canvas.transform.parent to attach the scene's script.
            GameObject root = Root(name);
            Canvas canvas = Canvas(name + "Canvas", root.transform, RenderMode.ScreenSpaceOverlay);
            return canvas;
        }

        private DefaultSphereTextureSetter Sphere(string name, params Texture2D[] textures)
        {
            // The renderer is a child of a root with the same name, and the setter goes on the
            // renderer's own object. With no textures, as in Prepare, textureArray gets an empty
            // array.
            MeshRenderer sphere = Renderer(name, Root(name).transform, "sphere");
            return Add<DefaultSphereTextureSetter>(sphere.gameObject, "meshRenderer", sphere, "textureArray", textures);
        }

        private void Splash()
        {
            GameObject app = Root("AppManager");
            Add<AppManager>(app, "appSettingTextAsset", assets.appSettingText, "hubDefaultSettingTextAsset", assets.hubDefaultSettingText,
                "objectPoolContainer", Go("ObjectPool", app.transform).transform);
            Add<UserRigManager>(Root("UserRig"), "cameraDefine", assets.cameraDefine, "controllerDefine", assets.controllerDefine,
                "defaultEventSystemPrefab", assets.eventSystem);
            Canvas dialogs = OverlayCanvas("PersistantCanvas");
            dialogs.sortingOrder = 1; // the dialogs over every scene
            // PersistantCanvas goes on the canvas's root, with a Dialogs rect under the canvas as
            // staticParent.
            Add<PersistantCanvas>(dialogs.transform.parent.gameObject, "staticParent", Rect("Dialogs", dialogs.transform), "dialogPrefab", assets.simpleDialog);
            Canvas overlay = OverlayCanvas("OverlayUI");
            // The anchored VR button is unwrapped back to its Button component because the field
            // takes a Button.
            Add<OverlayUIManager>(overlay.transform.parent.gameObject, "switchVRButton", Anchor((RectTransform)Button("SwitchVR", overlay.transform, "VR").transform, 1f, 0f).GetComponent<Button>(),
                "edgeRayBlocker", Add<CanvasGroup>(Rect("EdgeRayBlocker", overlay.transform).gameObject));
            Canvas splash = OverlayCanvas("Splash");
            Image("Logo", splash.transform, Sprite("logo"));
            Add<PanoramaVideoDemo.Imprint.VersionView>(splash.gameObject, "textUI", Text("Version", splash.transform));
            Add<SoundEffectManager>(Add<AudioSource>(Root("SoundEffectManager")).gameObject);
            // SplashScript shares the splash root with the AppStartTest it references;
            // splashTexture goes both to the sphere setter and to the script's own field.
            Add<SplashScript>(splash.transform.parent.gameObject, "appStartTest", Add<AppStartTest>(splash.transform.parent.gameObject), "overlayCanvasGO", splash.gameObject,
                "textureSetter", Sphere("SplashSphere", assets.splashTexture), "multiHubSphereTexture", assets.multiHubTexture, "splashTexture", assets.splashTexture);
        }

        private void ProjectLibrary()
        {
            Transform canvas = OverlayCanvas("ProjectLibrary").transform;
            // hubButtonParent is a rect carrying a GridLayoutGroup.
            Add<ProjectLibraryScript>(canvas.parent.gameObject, "descriptionText1", Text("Description1", canvas), "descriptionText2", Text("Description2", canvas),
                "userMessageText", Text("UserMessage", canvas), "hubButtonParent", Add<GridLayoutGroup>(Rect("HubList", canvas).gameObject).transform, "hubButtonPrefab", assets.hubButton);
        }

        private void Prepare()
        {
            GameObject root = Root("PrepareScene");
            Transform canvas = Canvas("PrepareCanvas", root.transform, RenderMode.ScreenSpaceOverlay).transform;
            // TestVideoPlayer holds the VideoPlayer and an AudioSource; the separate VideoTest
            // object only references that player.
            GameObject testPlayer = Go("TestVideoPlayer", root.transform);
            Add<AudioSource>(testPlayer);
            CheckVideoCompatScript videoTest = Add<CheckVideoCompatScript>("VideoTest", root.transform,
                "player", Add<VideoPlayer>(testPlayer), "testClips", assets.testClips);
            GameObject loadingAnim = Image("LoadingAnimation", canvas, Sprite("loadingAnimation")).gameObject;
            GameObject rollingArea = Rect("RollingTextArea", canvas).gameObject;
            Text rolling = Text("RollingText", rollingArea.transform);
            Add<CanvasGroup>(rolling.gameObject);
            GameObject progress = Rect("Progress", canvas).gameObject;
            GameObject errorArea = Rect("ErrorArea", canvas).gameObject;
            // Fields wrapped in new object[] { ... } receive a one-element array; the rolling text
            // script is added on the area object and points at the Text below it.
            PrepareStatusController status = Add<PrepareStatusController>("Status", canvas,
                "loadingAnimGOGroup", new object[] { loadingAnim }, "rollingTextArea", new object[] { rollingArea },
                "rollingTexts", new object[] { Add<RollingTextScript>(rollingArea, "textComponent", rolling) },
                "progressObj", new object[] { progress }, "progressIndicator", new object[] { Rect("ProgressFill", progress.transform) },
                "progressText", new object[] { Text("ProgressText", progress.transform) },
                "errorAreaObject", new object[] { errorArea }, "errorText", new object[] { Text("ErrorText", errorArea.transform) });
            Add<GalvaRio.ExComponent.ObjectInfo>(root);
            // Sphere is called without textures here. The open/close animation starts on, with
            // defaultOn true, and gets a CanvasGroup added to the prepare canvas itself.
            Add<PrepareSceneScript>(root, "apiUpdater", Add<APIUpdater>("APIUpdater", root.transform), "videoTestScript", videoTest,
                "loadingImage", Image("LoadingImage", canvas, Sprite("loading")), "prepareController", status,
                "backToHubButton", Anchor((RectTransform)Button("BackToHub", canvas, "Back to hubs").transform, 0f, 0f).GetComponent<Button>(),
                "reloadButton", Anchor((RectTransform)Button("Reload", canvas, "Reload").transform, 0f, 1f).GetComponent<Button>(),
                "textureSetter", Sphere("PrepareSphere"), "multiHubSphereTexture", assets.multiHubTexture, "splashTexture", assets.splashTexture,
                "sceneOpenCloseAnim", Add<MediaSceneOnOffAnim>(canvas.gameObject, "defaultOn", true, "canvasGroup", new object[] { Add<CanvasGroup>(canvas.gameObject) }),
                "downloadDialogPrefab", assets.downloadDialog);
        }

        private T MediaScene<T>(params object[] fields) where T : MediaSceneScriptBase
        {
            GameObject root = Root("MediaScene");
            Transform canvas = Canvas("SceneCanvas", root.transform, RenderMode.ScreenSpaceOverlay).transform;
            Light light = Add<Light>("SceneLight", root.transform);
            // Unlike Prepare, media scenes start with defaultOn false, and the animation also
            // receives the scene light.
            MediaSceneOnOffAnim anim = Add<MediaSceneOnOffAnim>(root, "defaultOn", false, "canvasGroup", new object[] { Add<CanvasGroup>(canvas.gameObject) },
                "sceneLight", light);
            Add<GalvaRio.ExComponent.ObjectInfo>(root);
            T script = Add<T>(root, "mediaMeshAssetObject", assets.mediaMesh, "sceneOpenCloseAnim", anim, "errorText", Text("ErrorText", canvas));
            // Set applies the caller's pairs on top of the shared fields; the video scenes pass
            // none.
            return Set(script, fields);
        }

        private void VideoScene<T>(bool stereo) where T : VideoSceneScriptBase
        {
            T script = MediaScene<T>();
            // These fields are set after MediaScene returns, which still comes before Awake
            // because components start only after the builder finishes.
            GameObject playerGo = Go("MediaPlayer", script.transform);
            MediaPlayer media = Add<MediaPlayer>(playerGo);
            // Only stereo scenes get an UpdateStereoMaterial; mono scenes hand null to
            // stereoProcessor.
            UpdateStereoMaterial stereoUpdater = stereo ? Add<UpdateStereoMaterial>(playerGo) : null;
            Set(script, "player", Add<AVProPlayerController>(playerGo, "stereoProcessor", stereoUpdater), "meshApplier", Add<ApplyToMesh>(playerGo, "_media", media));
            // Mono script types are never given a stereoUpdater field.
            if (stereo)
            {
                Set(script, "stereoUpdater", stereoUpdater);
            }
        }
    }
}
