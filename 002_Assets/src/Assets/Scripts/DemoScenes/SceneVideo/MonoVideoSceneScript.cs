/*
 * Plays a single non-stereo video using everything inherited from VideoSceneScriptBase, and adds
 * only a test setup. CreateTestEnvironment clears the scene data manager and registers eleven
 * fixed media sources. It then deserializes the scene model from a local JSON file and points both
 * the local path and the URL at the source with id 11. Finally it sets startPos to 10000 and turns
 * autoPlay on.
 */
using UnityEngine;
using GalvaRio;
using GalvaRio.IO;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
namespace PanoramaVideoDemo.SceneVideo
{
    public class MonoVideoSceneScript : VideoSceneScriptBase
    {
        /// <summary>
        /// base.CreateTestEnvironment() runs first, so every field assigned below replaces any
        /// value the base gave it.
        /// </summary>
        public override void CreateTestEnvironment()
        {
            base.CreateTestEnvironment();
            string mediaSourceTestSettingPath = "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\TestScene\\TestScene_Video_CubemapFB32.json";
            // Clearing before adding means the id 11 lookup resolves against the list registered
            // in this method.
            DataContainer.instance.sceneDataManager.ClearData();
            // The cube video is created first and passed first to AddMediaSourceData; its id 11 is
            // the one looked up below.
            MediaSourceData mediaData1 = new MediaSourceData(11, MediaSourceType.video, PlatformSpec.fileProtocol + "D:\\Work\\PanoramaVideoUnityDemo\\MediaSources\\Videos_Cube\\AVProSampleCube.mp4");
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
            DataContainer.instance.sceneDataManager.AddMediaSourceData(mediaData1, imageData1, imageData2, imageData3, audioData1, imageData4, imageData5, audioData2, imageData6, mediaData2, imageData7);
            //--load settings
            usedMedia = JsonConvert.DeserializeObject<SceneDataModel>(FileManager.LoadFileText(mediaSourceTestSettingPath));
            //--update paths
            mediaFileLocalPath = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(11, true, MediaSourceQualityType.type_raw);
            // The URL simply reuses the raw-quality main URL fetched for id 11.
            mediaFileUrl = mediaFileLocalPath;
            // The stereo scene starts at 0, while playback here is set to begin at 10000 and to
            // start without user action.
            startPos = 10000;
            autoPlay = true;
        }
    }
}
