/*
 * Plays a stereoscopic video. After the base class loads the media, InitStereoScene tells the
 * player the content is stereo and which layout to use. After the base builds the mesh, the mesh's
 * main renderer is handed to the inspector-assigned stereo material updater. The layout comes from
 * usedMedia, falling back to top-bottom with a logged error when usedMedia is null.
 * CreateTestEnvironment registers eleven fixed media sources, loads the scene model from a local
 * JSON file, targets the source with id 12, starts at position 0 and turns autoPlay on.
 */
using UnityEngine;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.Model;
using GalvaRio;
using GalvaRio.IO;
using Newtonsoft.Json;

namespace PanoramaVideoDemo.SceneVideo
{
    public class StereoVideoSceneScript : VideoSceneScriptBase
    {
        /// <summary>
        /// This must be assigned in the inspector, because LoadMediaMesh writes to it without first
        /// checking for null.
        /// </summary>
        [Header("StereoVideoSceneScript")]
        [SerializeField]
        protected RenderHeads.Media.AVProVideo.UpdateStereoMaterial stereoUpdater;

        #region MediaSceneScriptBase
        /// <summary>
        /// Fixed to true for every instance, independent of the stereoType in usedMedia.
        /// </summary>
        public override bool isStereo
        {
            get
            {
                return true;
            }
        }

        protected override void LoadSceneMedia()
        {
            base.LoadSceneMedia();
            // Stereo setup runs only after base.LoadSceneMedia() returns, so it reads usedMedia as
            // it stands at that point.
            InitStereoScene();
        }

        protected override void LoadMediaMesh()
        {
            base.LoadMediaMesh();
            // The renderer is read after base.LoadMediaMesh(), so the updater receives the
            // renderer of the mesh the base has just loaded.
            stereoUpdater._renderer = meshController.GetMainRenderer();
        }
        #endregion

        private void InitStereoScene()
        {
            // The default value applies only when usedMedia is null; otherwise it is overwritten
            // by the model's stereoType.
            SceneStereoType stereoType = SceneStereoType.topBottom;
            // A null usedMedia does not stop setup: the error is logged, and the player is still
            // switched to stereo using the top-bottom default.
            if (usedMedia == null)
            {
                Debug.LogError("StereoVideoSceneScript.InitStereoScene(): usedMedia is null, it's not set???");
            }
            else
            {
                stereoType = usedMedia.stereoType;
            }
            // The first argument is always true here; only the layout can vary between runs.
            player.SetStereoContent(true, stereoType);
        }

        /// <summary>
        /// special for testing
        /// </summary>
        public override void CreateTestEnvironment()
        {
            base.CreateTestEnvironment();
            string mediaSourceTestSettingPath = "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\TestScene\\TestScene_Video3D.json";
            // Data is cleared before the adds. The main stereo video takes id 12, while the
            // remaining entries reuse ids 1 to 10.
            DataContainer.instance.sceneDataManager.ClearData();
            MediaSourceData mediaData = new MediaSourceData(12, MediaSourceType.video, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Videos_Sphere_3D\\video-25-4k.mp4");
            MediaSourceData imageData1 = new MediaSourceData(1, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\info-icon-30.png");
            MediaSourceData imageData2 = new MediaSourceData(2, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\158402.png");
            MediaSourceData imageData3 = new MediaSourceData(3, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\Yoshi_Icon.png");
            MediaSourceData imageData4 = new MediaSourceData(4, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\Yoshi-Flower-icon.png");
            MediaSourceData audioData1 = new MediaSourceData(5, MediaSourceType.audio, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Audios_Track\\02. Venice Rooftops.mp3");
            MediaSourceData imageData5 = new MediaSourceData(6, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\silent1600.png");
            MediaSourceData audioData2 = new MediaSourceData(7, MediaSourceType.audio, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Audios_Track\\209. Bicycle.mp3");
            MediaSourceData imageData6 = new MediaSourceData(8, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\DDG-icon_256x256.png");
            MediaSourceData mediaData2 = new MediaSourceData(9, MediaSourceType.video, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Videos_Plain\\Sword.mp4");
            MediaSourceData imageData7 = new MediaSourceData(10, MediaSourceType.image, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Icons\\bomb_PNG26.png");
            //--add them to data manager
            DataContainer.instance.sceneDataManager.AddMediaSourceData(mediaData, imageData1, imageData2, imageData3, audioData1, imageData4, imageData5, audioData2, imageData6, mediaData2, imageData7);
            //--load settings
            usedMedia = JsonConvert.DeserializeObject<SceneDataModel>(FileManager.LoadFileText(mediaSourceTestSettingPath));
            //--update paths
            mediaFileLocalPath = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(12, true, MediaSourceQualityType.type_raw);
            // The local path and the URL are the same string: the raw-quality main URL of source
            // 12.
            mediaFileUrl = mediaFileLocalPath;
            // These assignments come after the base call, so they replace whatever start position
            // and autoplay setting the base assigned.
            startPos = 0;
            autoPlay = true;
        }
    }
}
