/*
 * Compile-time constants shared across the app: scene names, sorting-layer names, data-file names,
 * API sub-paths, quality-level indices, camera depths, device and controller identifier strings,
 * feature-module keys and UI values. Other classes read these values, so editing a string changes
 * what they match or load. AppManager.SetQuality reads the quality indices from here.
 */
using UnityEngine;

namespace PanoramaVideoDemo
{
	public static class AppConstant
	{
        // Minimal storage space needed for you to install this app
        public const int APP_MINIMAL_STORAGE_MB = 30;
        // Scene Name
        public const string SCENE_NAME_SPLASH = "03SplashSphere";
        public const string SCENE_NAME_PROJECT_LIBRARY = "05ProjectLibrary";
        public const string SCENE_NAME_PREPARE = "10Prepare";
        public const string SCENE_NAME_IMAGE = "20ImageScene";
        public const string SCENE_NAME_IMAGE_3D = "21ImageStereoScene";
        public const string SCENE_NAME_VIDEO = "30VideoScene";
        public const string SCENE_NAME_VIDEO_3D = "31VideoStereoScene";
        // SORTING LAYER
        public const string SORTINGLAYER_DEFAULT = "Default"; //Default sorting layer name
        public const string SORTINGLAYER_BACKGROUND_MEDIA = "BackgroundMedia";  //Media container layer name
        // Import Path
        public const string FOLDER_NAME_IMPORT = "Player360ImportData";
        public const string FOLDER_NAME_SCENEDATA = "SceneData";
        /// <summary>
        /// Two placeholders are filled by string.Format, so arguments 3 and 7 give
        /// "Scene_3_7.json". A caller that passes fewer than two arguments makes Format throw a
        /// FormatException.
        /// </summary>
        public const string FILE_NAME_SCENEDATA_UNFORMAT = "Scene_{0}_{1}.json";
        public const string FILE_NAME_SCENELIST = "SceneList.json";  //json location: {Project}/Player360ImportData/SceneList.json
        /// <summary>
        /// Single placeholder for the hub name, so a hub named Main yields "SceneList_Main.json".
        /// </summary>
        public const string FILE_NAME_SCENELIST_WITH_HUBNAME = "SceneList_{0}.json";  //json location: {Project}/Player360ImportData/SceneList_{Hub Name}.json
        public const string FILE_NAME_MEDIASOURCE_LIST = "MediaSourceList.json";  //json location: {Project}/Player360ImportData/MediaSourceList.json
        public const string FILE_NAME_HUBLIST = "HubList.json";  //json location: {Project}/Player360ImportData/HubList.json
        public const string FILE_NAME_SETTING = "UserSetting.json";  //json location: {Project}/Player360ImportData/UserSetting.json
        public const string FILE_NAME_HUBSETTING = "HubSetting.json";  //json location: {Project}/Player360ImportData/HubSetting.json
        public const string FILE_NAME_REGISTRY = "Registry.json";  //json location: {Project}/Player360ImportData/Registry.json
        // API URL
        public const string URL_SUB_ROOTV3_RELEASE = "/api/v3/media";
        /// <summary>
        /// These sub-paths start with a slash and hold no host, so they are joined to a base
        /// address kept outside this class. The debug variant inserts /debug between v3 and media.
        /// </summary>
        public const string URL_SUB_ROOTV3_DEBUG = "/api/v3/debug/media";
        public const string URL_SUB_DEVICE_REGISTRY = "/api/device";
        public const string URL_SUB_BUGREPORT = "/api/device/report";
        //Quality Level. Index of level on "Quality/Settings" tab.
        public const int QUALITY_LEVEL_NOVR_LOW = 0;
        /// <summary>
        /// These are positions in the project's quality list, not names. AppManager.SetQuality uses
        /// 0 and 1 for non-VR mobile and desktop and 3 in the editor, so reordering the Quality
        /// settings list changes which preset each constant selects.
        /// </summary>
        public const int QUALITY_LEVEL_NOVR_HIGH = 1;
        public const int QUALITY_LEVEL_VR_MOBILE_LOW = 2;
        public const int QUALITY_LEVEL_VR_MOBILE_HIGH = 3;
        public const int QUALITY_LEVEL_VR_DESKTOP = 4;
        //Camera depth
        public const int CAMERA_DEPTH_NORMAL = 0;
        /// <summary>
        /// Cameras with a higher depth draw after lower ones, so depth 1 renders on top of cameras
        /// at depth 0.
        /// </summary>
        public const int CAMERA_DEPTH_LATER = 1; //Render later if there is extra render request
        //Deadzone
        public const int CAMERA_DEADZONE_DEGREE = 5;
        //Input Input Detect Limit
        public const float INPUT_SCREEN_LIMIT_HORIZONTAL = 0.1f;
        public const float INPUT_SCREEN_LIMIT_VERTICAL = 0.2f;
        //Vr Device
        public const string VR_DEVICE_NONE = "None";
        public const string VR_DEVICE_CARDBOARD = "cardboard";
        public const string VR_DEVICE_DAYDREAM = "daydream";
        public const string VR_DEVICE_OCULUS = "Oculus";
        public const string VR_DEVICE_STEAMVR = "OpenVR";
        //Vr Audio
        public const string VR_AUDIO_RIFT = "Rift Audio";
        public const string VR_AUDIO_HTCVIVE = "HTC VIVE USB Audio";
        //Vr Controller
        public const string VR_CONTROLLER_GOOGLEVR_DAYDREAMCONTROLLER = "Daydream";
        public const string VR_CONTROLLER_WMR_CONTROLLER = "Spatial Controller";
        public const string VR_CONTROLLER_WMR_CONTROLLER_RIGHT = "Spatial Controller - Right";
        //Feature Module Key, same to MediaSplashManager
        public const string FEATURE_KEY_MENU = "SceneMenuManager";
        public const string FEATURE_KEY_TBEAUDIO = "SceneAudioFBPlayer";
        public const string FEATURE_KEY_MEDIAINTERACTIVE = "SceneMediaInteractive";
        public const string FEATURE_KEY_DYNAMICUI = "DynamicUIManager";
        public const string FEATURE_KEY_GOOGLEANALYTICS = "GoogleAnalytic";
        public const string OBJECT_KEY_MENU_ITEM = "MenuCard";
        public const string OBJECT_KEY_MEDIAINTERACTIVE_PREFIX = "MediaInteractive_";
        //Hotspot Video
        public const int HOTSPOT_VIDEO_SHOWTIME_BUFFER_LONG = 2000;
        public const int HOTSPOT_VIDEO_SHOWTIME_BUFFER_SHORT = 400;
        //UI
        public const int UI_SIZE_MULTIPLY = 20;
        /// <summary>
        /// Color is a struct and cannot be const, so static readonly gives one shared value with
        /// zero RGB and zero alpha, which is fully transparent black.
        /// </summary>
        public static readonly Color COLOR_TRANSPARENT = new Color(0, 0, 0, 0);
    }
}
