using System.Collections.Generic;
using GalvaRio.IO;
using UnityEngine;
using Newtonsoft.Json;
using System.IO;
using UnityEngine.Networking;
using System.Collections;
using System;
namespace GalvaRio.Network
{
    /// <summary>
    /// Manage cached internet content
    /// </summary>
    [Serializable]
    public class CacheManager
    {
        /// <summary>
        /// Only this map goes into the cache-list JSON. It maps each URL to its local file path.
        /// JsonProperty lets Newtonsoft read and write it through the private setter.
        /// </summary>
        [JsonProperty]
        private Dictionary<string, string> urlToFileDict { get; set; }

        /// <summary>
        /// This is the path of the cache-list file, set once by LoadFileList. AddItem has a
        /// parameter with the same name that hides this field inside that method.
        /// </summary>
        private static string fileFullPath;
        /// <summary>
        /// There is a single shared instance, created by the static constructor. Every static
        /// method below reads it without a null check.
        /// </summary>
        private static CacheManager instance;
        /// <summary>
        /// These loaders are never written to the cache-list file, so they only live for the
        /// current run. Keys are the requested URLs, not local paths.
        /// </summary>
        private Dictionary<string, DataLoader> cachedLoader; //assetbundle, texture cached
        /// <summary>
        /// RetrieveUnityObjAsync increments this once per call, including calls with a cache hit.
        /// </summary>
        private Dictionary<string, int> urlCallCounter; // track url request number
        /// <summary>
        /// URLs in this set survive RemoveMemoryCache and ClearAllMemoryCache(false). Only
        /// ClearAllMemoryCache(true) empties it.
        /// </summary>
        private HashSet<string> keepUrlInCache; // these url will keep in cache instead clear it.
        /// <summary>
        /// The runtime runs this once, before the first access to any static member. That is why
        /// CallForInstance can be empty.
        /// </summary>
        static CacheManager()
        {
            //generate a cache manager instance
            LoadFileList();
        }
        private CacheManager()
        {
            if (urlToFileDict == null)
                urlToFileDict = new Dictionary<string, string>();
            cachedLoader = new Dictionary<string, DataLoader>();
            urlCallCounter = new Dictionary<string, int>();
            keepUrlInCache = new HashSet<string>();
        }
        /// <summary>
        /// Just for call static constructor. static constructor will auto called if access something in the class.
        /// </summary>
        public static void CallForInstance()
        {
        }

        /// <summary>
        /// Get list of cached url
        /// </summary>
        /// <returns></returns>
        public static HashSet<string> GetCachedUrlList()
        {
            // Returns a copy, so callers cannot change the URL-to-file map through it.
            if (instance == null)
                return new HashSet<string>();
            else
                return new HashSet<string>(instance.urlToFileDict.Keys);
        }

        /// <summary>
        /// Read file list from datafile.
        /// </summary>
        static void LoadFileList()
        {
            if (instance != null)
                return;
            Debug.Log("CacheManager.LoadFileList() Create manager instance.");
            fileFullPath = Path.Combine(Application.persistentDataPath, NetworkConstant.NAME_FILE_CACHELIST);
            // An existing list file restores the saved URL map. Otherwise the manager starts with
            // an empty map.
            if (FileManager.ExistFile(fileFullPath, true))
            {
                string fileString = FileManager.LoadFileText(fileFullPath);
                instance = JsonConvert.DeserializeObject<CacheManager>(fileString);
            }
            else
            {
                instance = new CacheManager();
            }
        }
        static void SaveFileList()
        {
            if (instance == null)
                return;
            // The whole map is rewritten on every change, so the cost grows with the number of
            // cached URLs.
            string JsonString = JsonConvert.SerializeObject(instance);
            FileManager.Save(JsonString, fileFullPath);
        }

        /// <summary>
        /// Add a item to cachedList
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileFullPath"></param>
        public static void AddItem(string url, string fileFullPath)
        {
            // Nothing is registered unless the file is already on disk. The existence check and
            // the map key both use this parameter path, not the cache-list path.
            if (!FileManager.ExistFile(fileFullPath, false))
                return;
            // A second call for the same URL replaces the mapping. The previous file stays on
            // disk.
            instance.urlToFileDict[url] = fileFullPath;
            SaveFileList();
        }

        /// <summary>
        /// delete cached files
        /// </summary>
        /// <param name="urls"></param>
        public static void RemoveItems(params string[] urls)
        {
            foreach (string url in urls)
            {
                if (url == null)
                    continue;
               // Any download for the URL is cancelled even when nothing is cached for it yet.
               FileDownloader.CancelDownload(url);
                string filePath = GetCachedFilePath(url);
                // GetCachedFilePath has already dropped entries whose file is gone, so only
                // existing files reach the delete.
                if (!string.IsNullOrEmpty(filePath))
                {
                    FileManager.DeleteFile(filePath);
                    instance.urlToFileDict.Remove(url);
                }
            }
            // The list is saved once after the loop, not per URL.
            SaveFileList();
        }
        /// <summary>
        /// Get local cached file path corresponding to this url.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="withPrefix"></param>
        /// <returns></returns>
        public static string GetCachedFilePath(string url, bool withPrefix = false)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            if (IsFileCached(url))
            {
                string cachedFile = instance.urlToFileDict[url];
                // A mapping whose file has disappeared is removed and saved, and the method
                // returns null.
                if (FileManager.ExistFile(cachedFile, false))
                {
                    // The prefixed form is what the loaders expect when reading a local file.
                    if (withPrefix)
                        return PlatformSpec.fileProtocol + cachedFile;
                    else
                        return cachedFile;
                }
                else
                {
                    instance.urlToFileDict.Remove(url);
                    SaveFileList();
                }
            }
            return null;
        }

        /// <summary>
        /// Query whether this url's file is cached.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsFileCached(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            return instance.urlToFileDict.ContainsKey(url);
        }


        /// <summary>
        /// An empty fileName writes nothing. The file goes under PATH_CACHE and is registered only
        /// if AddItem then finds it on disk.
        /// </summary>
        public static void SaveUrlText(string content, string fileName, string url)
        {
            if (string.IsNullOrEmpty(fileName))
                return;
            string filepath = GalvaRioUtility.PathCombiner(NetworkConstant.PATH_CACHE, fileName);
            FileManager.Save(content, filepath);
            AddItem(url, filepath);
        }

        /// <summary>
        /// retrieve unity type data with url or directory path with file name, 
        /// currently support T: Texture2D, Sprite, AudioClip
        /// more info please check DataLoader.cs
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">
        /// file url: "http://example.com" or "https://example.com" or WWW server path "file://" or direct file path "/SDCard/example/myfile";while file name is necessary.
        /// directory path with file name: "/SDCard/example/myfile"
        /// </param>
        /// <param name="context"></param>
        /// <param name="finishCallback"></param>
        /// <param name="param">
        /// currently it only support texture and sprite
        /// param[0]=FilterMode, param[1]=aniso, param[2]=isMipmap, example: param = new string[] { FilterMode.Bilinear.ToString(), "16", "false" };
        /// </param>
        /// <param name="errorCallback"></param>
        public static void RetrieveUnityObjAsync<T>(string url, MonoBehaviour context, System.Action<T> finishCallback, System.Action<string> errorCallback = null, params string[] param)
             where T : class
        {
            // Invalid URLs are rejected before they are counted or cached.
            if (!GalvaRioUtility.IsUrlValid(url))
            {
                errorCallback?.Invoke("url is not valid");
                return;
            }
            if (instance.urlCallCounter.ContainsKey(url))
                instance.urlCallCounter[url] += 1;
            else
                instance.urlCallCounter[url] = 1;

            // A hit in memory or on disk needs no download. Otherwise the coroutine runs on
            // context and stops if that object is destroyed.
            if (RetrieveUnityObjAsync_CacheData<T>(url, finishCallback, errorCallback, param))
                return;

            context.StartCoroutine(RetrieveUnityObjAsyncInternet<T>(url, context, finishCallback, errorCallback, param));
        }
        /// <summary>
        /// Returns true when the request was answered or a loader was started or joined. False
        /// means nothing usable is cached locally.
        /// </summary>
        static bool RetrieveUnityObjAsync_CacheData<T>(string url, System.Action<T> finishCallback, System.Action<string> errorCallback, params string[] param)
             where T : class
        {
            if (instance.cachedLoader.ContainsKey(url))
            {
                // A loader still running gets the new callbacks attached, so no second request is
                // sent.
                if (!instance.cachedLoader[url].finished)
                {
                    instance.cachedLoader[url].AddCallback<T>(finishCallback, errorCallback);
                    return true;
                }
                else if(instance.cachedLoader[url].success)
                {
                    // A finished, successful loader answers immediately on the caller's stack. If
                    // the converter produced null, the callback receives null.
                    finishCallback?.Invoke(instance.cachedLoader[url].GetLoadedData<T>());
                    return true;
                }
            }
            // A finished loader that failed falls through here and is replaced by a new one, which
            // acts as a retry. Any URL containing the file protocol is loaded directly, without a
            // cache-list lookup.
            if (url.Contains(PlatformSpec.fileProtocol))
            {
                DataLoader loader = DataLoader.Create<T>(url, finishCallback, errorCallback, true, param);
                // The loader is stored under the original URL, so later calls for that URL can
                // reuse it.
                instance.cachedLoader[url] = loader;
                return true;
            }
            else if (!string.IsNullOrEmpty(GetCachedFilePath(url, true)))
            {
                // Local cached file, load from local file
                DataLoader loader = DataLoader.Create<T>(GetCachedFilePath(url, true), finishCallback, errorCallback, true, param);
                instance.cachedLoader[url] = loader;
                return true;
            }
            return false;
        }
        static IEnumerator RetrieveUnityObjAsyncInternet<T>(string url, MonoBehaviour context, System.Action<T> finishCallback, System.Action<string> errorCallback, params string[] param)
            where T : class
        {
            // The downloader is polled once per frame until it reports finished.
            FileDownloader downloader = CacheUrl(url, context);
            while (!downloader.finished)
                yield return null;
            // This succeeds only if the downloaded file is now listed for this URL. Otherwise the
            // downloader's error text is passed on.
            if (!RetrieveUnityObjAsync_CacheData<T>(url, finishCallback, errorCallback, param))
                errorCallback?.Invoke("CacheManager.RetrieveUnityObjAsyncInternet() download failed. " + downloader.errorMessage);
        }

        /// <summary>
        /// prevent some cached content not clear from memory
        /// </summary>
        /// <param name="includeUrls"></param>
        public static void SetKeepMemoryCache(params string[] includeUrls)
        {
            // The set ignores duplicates, so adding the same URL twice is harmless.
            foreach (string url in includeUrls)
                instance.keepUrlInCache.Add(url);
        }
        /// <summary>
        /// remove cached content from memory
        /// </summary>
        /// <param name="includeUrls"></param>
        public static void RemoveMemoryCache(params string[] includeUrls)
        {
            foreach (string url in includeUrls)
            {
                // Kept URLs are skipped without any notice.
                if (!instance.keepUrlInCache.Contains(url))
                    instance.cachedLoader.Remove(url);
            }
        }
        /// <summary>
        /// clear cached content in memory
        /// </summary>
        /// <param name="dontKeepCache">if true all cached content will clear</param>
        public static void ClearAllMemoryCache(bool dontKeepCache = false)
        {
            if (dontKeepCache)
            {
                instance.cachedLoader.Clear();
                instance.keepUrlInCache.Clear();
            }
            else
            {
                // only remove which not in keep cache list
                foreach (string url in new List<string>(instance.cachedLoader.Keys))
                {
                    // Removing entries is allowed here because the loop walks a copy of the keys.
                    if (!instance.keepUrlInCache.Contains(url))
                        instance.cachedLoader.Remove(url);
                }
            }
        }

        /// <summary>
        /// Download target url into cached directory
        /// </summary>
        /// <param name="url"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static FileDownloader CacheUrl(string url, MonoBehaviour context)
        {
            // The local file name is derived from the URL, and the file is stored under
            // PATH_CACHE.
            return FileDownloader.CreateFileDownloader(url, NetworkConstant.PATH_CACHE, GalvaRioUtility.GetFileNameFromUrl(url, false), context, false, true);
        }
    }
}
