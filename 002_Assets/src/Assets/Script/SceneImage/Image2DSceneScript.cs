/*
 * Loads a flat 2D image scene by handing the loaded texture, unchanged, to the base class as a
 * one-element array, and adds an editor test setup. The test setup clears the scene data manager
 * and registers a fixed set of image, audio and video media sources. It then fills usedMedia from
 * a JSON test file and resolves the raw-quality URL of media id 13 into both mediaFileLocalPath
 * and mediaFileUrl, so CreateTestEnvironment must run before anything reads those fields.
 */
using UnityEngine;
using PanoramaVideoDemo.Model;
using GalvaRio;
using GalvaRio.IO;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.SceneImage
{
    public class Image2DSceneScript : ImageSceneScriptBase
    {
        [Space(10f)]
        [SerializeField] private Texture2D defaultBackgroundTexture;

        /// <summary>
        /// Only forwards to the base Awake; if this override grows, keep the base call so the base
        /// class setup still runs.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }


        /// <summary>
        /// The array return type lets the base class take several textures. For a flat image the
        /// loaded texture is placed in a new one-element array, with no copy made of the texture
        /// itself.
        /// </summary>
        protected override Texture2D[] ProcessMediaImage(Texture2D loadedTexture)
        {
            return new Texture2D[] { loadedTexture };
        }




        // -------------------------------- Test Methods ------------------------------------
        public override void CreateTestEnvironment()
        {
            base.CreateTestEnvironment();

            string testFile = @"D:\Work\PanoramaVideoUnityDemo\MediaSources\TestScene\TestScene_Image.json";

            // Clearing first keeps earlier registrations from mixing with the test set added
            // below.
            DataContainer.instance.sceneDataManager.ClearData();

            // Each entry pairs an id, a media type and a file URL built by prefixing the platform
            // file protocol. The ids do not follow the declaration order, so lookups must use the
            // id rather than the position.
            MediaSourceData imageData1 = new MediaSourceData(13, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Images_Sphere\Ubi30.png");
            MediaSourceData imageData2 = new MediaSourceData(1, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\info-icon-30.png");
            MediaSourceData imageData3 = new MediaSourceData(2, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\158402.png");
            MediaSourceData imageData4 = new MediaSourceData(3, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\Yoshi_Icon.png");
            MediaSourceData imageData5 = new MediaSourceData(4, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\Yoshi-Flower-icon.png");

            MediaSourceData audioData1 = new MediaSourceData(5, MediaSourceType.audio, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Audios_Track\02. Venice Rooftops.mp3");
            MediaSourceData imageData6 = new MediaSourceData(6, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\silent1600.png");
            MediaSourceData audioData2 = new MediaSourceData(7, MediaSourceType.audio, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Audios_Track\209. Bicycle.mp3");
            MediaSourceData imageData7 = new MediaSourceData(8, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\DDG-icon_256x256.png");
            MediaSourceData videoData1 = new MediaSourceData(9, MediaSourceType.video, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Videos_Plain\Sword.mp4");
            MediaSourceData imageData8 = new MediaSourceData(10, MediaSourceType.image, PlatformSpec.fileProtocol + @"D:\Work\PanoramaVideoUnityDemo\MediaSources\Icons\bomb_PNG26.png");


            // The argument order differs from both the variable numbering and the ids (imageData5
            // comes after audioData1), which matters only if the manager depends on position.
            DataContainer.instance.sceneDataManager.AddMediaSourceData(imageData1, imageData2, imageData3, imageData4, audioData1, imageData5, imageData6, audioData2, imageData7, videoData1, imageData8);

            // usedMedia is read from the JSON test file through FileManager rather than taken from
            // the scene data manager.
            usedMedia = Newtonsoft.Json.JsonConvert.DeserializeObject<SceneDataModel>(FileManager.LoadFileText(testFile));

            // Id 13 is imageData1, the sphere image registered above, and type_raw asks for its
            // raw-quality URL.
            mediaFileLocalPath = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(13, true, MediaSourceQualityType.type_raw);
            // Both fields get the same value, so either one the base class reads points at the
            // same test image.
            mediaFileUrl = mediaFileLocalPath;
        }
    }
}
