/*
 * Holds the names and paths that the network and cache code share. The cache folder sits under the
 * persistent data path, and the asset bundle folder sits under streaming assets. It also names the
 * cached-list and local URL map files, and sets whether fetched textures get mipmaps by default.
 * GetImportPath chooses a per-platform root folder for imported files.
 */
using GalvaRio.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

namespace GalvaRio.Network {
    public static class NetworkConstant {
        /// <summary>
        /// 缓存在本地的记录文件。
        /// </summary>
        public const string NAME_FILE_CACHELIST = "CachedList.json";
        
        /// <summary>
        /// 缓存目录
        /// </summary>
        public const string NAME_FOLDER_CACHE = "ROCK_CACHE"; // 缓存目录名
        
        /// <summary>
        /// AssetManager库目录
        /// </summary>
        public const string NAME_FOLDER_ASSETBUNDLE = "AssetBundles"; // AssetManager库目录
 
        /// <summary>
        /// 缓存路径
        /// </summary>
        public static string PATH_CACHE { get { return GalvaRioUtility.PathCombiner(Application.persistentDataPath, NAME_FOLDER_CACHE); } }

        /// <summary>
        /// Checks platforms in order: editor, then Android, then any non-mobile platform. Any other
        /// mobile platform gets an empty string, which callers must handle.
        /// </summary>
        public static string GetImportPath(string folderName) {
            if(PlatformSpec.IsEditor()) {
                return Path.Combine(@"D:\Work\PanoramaVideoUnityDemo\FeatureTest", folderName);
            }
            else if(PlatformSpec.IsAndroid()) {
                // Calls the static Java method Environment.getExternalStorageDirectory() through
                // raw JNI; the signature string declares no arguments and a java.io.File result.
                var envCls = new AndroidJavaClass("android.os.Environment");
                var method_getExternalStorageDirectory_ID = AndroidJNI.GetStaticMethodID(envCls.GetRawClass(), "getExternalStorageDirectory", "()Ljava/io/File;");
                var file = AndroidJNI.CallStaticObjectMethod(envCls.GetRawClass(), method_getExternalStorageDirectory_ID, new jvalue[] { });

                // Looks up getPath on the returned File's class to get the directory as a Java
                // string.
                var method_getPath_ID = AndroidJNI.GetMethodID(AndroidJNI.GetObjectClass(file), "getPath", "()Ljava/lang/String;");
                var externalSDCardPath = AndroidJNI.CallObjectMethod(file, method_getPath_ID, new jvalue[] { });

                string path = AndroidJNI.GetStringUTFChars(externalSDCardPath);
                // Releases both JNI local references, because repeated calls would otherwise keep
                // filling the local reference table.
                AndroidJNI.DeleteLocalRef(file);
                AndroidJNI.DeleteLocalRef(externalSDCardPath);
                return GalvaRioUtility.PathCombiner(path, folderName);
            }
            else if(!PlatformSpec.IsMobilePlatform()) {
                var currentPath = Path.GetFullPath(".");
                currentPath = Path.Combine(currentPath, folderName);
                return folderName;
            }
            else {
                return string.Empty;
            }
        }
        /// <summary>
        /// 资源包目录
        /// </summary>
        public static string PATH_ASSETBUNDLE { get { return GalvaRioUtility.UnityPathCombiner(Application.streamingAssetsPath, NetworkConstant.NAME_FOLDER_ASSETBUNDLE); } }


        /// <summary>
        /// 本地数据dump时，通用本地URL映射dict的名称。
        /// </summary>
        public const string NAME_FILE_LOCAL_URL_DICT_JSON = "LocalProxyDict.json";


        #region Downloading setting

        /// <summary>
        /// 获取的贴图是否生成MipMap
        /// </summary>
        public const bool SETTING_TEXTURE_DEFAULTMIPMAP = true;

        #endregion

    }

}
