using UnityEngine;

namespace PanoramaVideoDemo
{
    public static class AppFeatureOption
    {
        //DEBUG SWITCH
        public static bool DEBUG_SWITCH_ERROR_REPORT = true; //Is error report allowed, if NO error report will turn off
        public static bool LOG_SWITCH_SAVEDATA_CONTENT = false; //For DEBUG PURPOSE ONLY.
        public static bool LOG_SWITCH_MEDIASOURCE_SELECTION_WARNING = false;
        public static bool LOG_SWITCH_SCENE_DELETE_DETAIL = false;
        public static bool DEBUG_SWITCH_TEST_MOCKUPAPI = false;
        //Feature Default Value
        public const int FEATURE_VALUE_CAMERA_FOV_HORIZONTAL_DEFAULT = 100;
        public const float FEATURE_VALUE_CAMERA_POINTER_DISTANCE = 5f;
        //Feature Switch
        public static bool FEATURE_SWITCH_ALWAYSCLEARCACHE = false;
        public static bool FEATURE_SWITCH_CAMERA_POINTER_STEREO_AUTOHIDE = true;
        public static bool FEATURE_SWITCH_CAMERA_GAZE_VISUALPOINT = true;
        public static bool FEATURE_SWITCH_KEEP_CACHE_MENUGRAPHIC
        {
            get
            {
                if (GalvaRio.PlatformSpec.IsApple() && GalvaRio.PlatformSpec.IsMobilePlatform())
                {
                    return false;
                }
                return true;
            }
        }
        public static bool FEATURE_SWITCH_NOSLEEP = true; //Will the device sleep while app running
        public static bool NETWORK_DELETE_SOURCE_ON_IMPORT
        {
            get
            {
                if (!UnityEngine.Application.isEditor)
                {
                    return true;
                }
                return false;
            }
        } //Will the app remove source file after import process done
        public static bool FEATURE_SWITCH_DISABLE_VRVIEW_ON_LOWPHONE = true;
        public static bool FEATURE_SWITCH_LEGACYMENU = true;
        public static bool FEATURE_SWITCH_SHOW_SETTING_IN_LIBRARY = true;
    }
}
