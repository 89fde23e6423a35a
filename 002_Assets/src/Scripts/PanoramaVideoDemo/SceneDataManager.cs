/*
 * Tracks one download session per scene id, downloads each scene's media files through
 * CacheManager on a coroutine hosted by AppManager.instance, and reports progress from 0 to 100.
 * Each file's progress is weighted by its share of the scene's full size, which UrlSizeManager
 * measures and stores on the scene model before it is saved. Cancelling stops the coroutine and
 * cancels only the URLs that no other running session still needs. Loading reads the saved scene
 * list, drops models that fail to load, and deletes scenes marked downloaded whose files are
 * incomplete. Each running session holds a sleep-prevention key made from the class name and the
 * scene id, and every exit path releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;
using GalvaRio;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using GalvaRio.Network;
using GalvaRio.IO;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Scene data manager that keeps persistence in SavableData files and media files in
    /// CacheManager's cache, with sessions kept in sceneDownloadSessionDict.
    /// </summary>
    public class SceneDataManager : SceneDataManagerBase
    {
        /// <summary>
        /// An entry exists only while a scene's download is running or until it is cancelled or
        /// cleared; both IsSceneDownloading and DownloadScene_GetProgress treat a missing key as
        /// "not downloading".
        /// </summary>
        private Dictionary<int, SceneDownloadSession> sceneDownloadSessionDict = new Dictionary<int, SceneDownloadSession>(); //key=sceneId


        /// <summary>
        /// Protected, so instances are made through CreateInstance; the hub name goes to the base
        /// class and is later used to build the SceneListData that gets loaded.
        /// </summary>
        protected SceneDataManager(string _hubName = null) : base(_hubName)
        {
        }

        public static SceneDataManager CreateInstance(string _hubName = null)
        {
            return new SceneDataManager(_hubName);
        }

        /// <summary>
        /// Stops every running session's coroutine and drops its callbacks, so no success or fail
        /// callback fires after clearing. File downloaders already started are left as they are.
        /// </summary>
        public override void ClearData()
        {
            base.ClearData();

            foreach (SceneDownloadSession sds in sceneDownloadSessionDict.Values)
            {
                if (sds.downloadCoroutine != null)
                {
                    AppManager.instance.StopCoroutine(sds.downloadCoroutine);
                }
                sds.ResetCallbacks(null, null);
            }
            // Releases the sleep-prevention key that DownloadScene_Coroutine took for each scene,
            // before the dictionary that holds the ids is emptied.
            foreach (int sceneId in sceneDownloadSessionDict.Keys)
            {
                AppManager.SetPreventSleep(false, typeof(SceneDataManager).Name + "_" + sceneId);
            }
            sceneDownloadSessionDict.Clear();
        }


        #region scene download process

        /// <summary>
        /// True only when every URL of every media source used by the scene is already downloaded;
        /// trySearchNewScene is passed on to GetMediaSourceIds unchanged.
        /// </summary>
        public override bool IsScenePlayable(SceneDataModel sceneData, bool trySearchNewScene = false)
        {
            if (!FileDownloader.AreFilesDownloaded(GetMediaSourceSetUrls(GetMediaSourceIds(sceneData, trySearchNewScene))))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// With indirect set, a scene also counts as downloading when any running session's scene
        /// lists it in linkedScenes. For example, if scene 5 is downloading and its linkedScenes
        /// contains 8, then IsSceneDownloading(8, true) is true, while IsSceneDownloading(8) is
        /// false.
        /// </summary>
        public override bool IsSceneDownloading(int sceneId, bool indirect = false)
        {
            if (!indirect)
            {
                return sceneDownloadSessionDict.ContainsKey(sceneId);
            }
            else
            {
                if (sceneDownloadSessionDict.ContainsKey(sceneId))
                {
                    return true;
                }

                foreach (int downloadingSceneId in sceneDownloadSessionDict.Keys)
                {
                    // The newer version of the downloading scene is read when one exists, which
                    // matches the model DownloadScene chose for that session.
                    SceneDataModel sceneData = GetSceneData(downloadingSceneId, SceneExist(downloadingSceneId, true));

                    if (sceneData == null)
                    {
                        Debug.LogWarning("SceneDataManager.IsSceneDownloading(): scene id not found! id=" + downloadingSceneId);
                        continue;
                    }

                    if (sceneData.linkedScenes != null && sceneData.linkedScenes.Contains(sceneId))
                    {
                        return true;
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// The same check as IsScenePlayable, run over the media source ids of all scenes.
        /// </summary>
        public override bool AreAllScenesPlayable(bool trySearchNewScene = false)
        {
            if (!FileDownloader.AreFilesDownloaded(GetMediaSourceSetUrls(GetAllMediaSourceIds(trySearchNewScene))))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The coroutine runs on the caller's MonoBehaviour, so it stops if that object is
        /// destroyed or deactivated. The newer scene version is measured whenever one exists.
        /// </summary>
        public override void RetrieveFullFileSize(MonoBehaviour context, int sceneId, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            context.StartCoroutine(RetrieveFullFileSize_Coroutine(sceneId, SceneExist(sceneId, true), successCallback, failCallback));
        }

        /// <summary>
        /// Measures the total size of a scene's media URLs and the part not yet downloaded, stores
        /// both on the model, and saves it. A negative sceneId selects the combined all-scene
        /// model.
        /// </summary>
        private IEnumerator RetrieveFullFileSize_Coroutine(int sceneId, bool newerVersion, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            bool successMark = false;

            // Only a real scene id is checked for existence, and a scene whose fullSize is already
            // above zero returns success at once without measuring again.
            if (sceneId >= 0)//all scene retrieve, don't need to check existance
            {
                //------ first, get scene data block
                if (!SceneExist(sceneId, newerVersion))
                {
                    string errorMsg = "SceneDataManager.RetrieveFullFileSize_Coroutine(), scene doesn't exist! id=" + sceneId + " newerVersion=" + newerVersion;
                    Debug.LogError(errorMsg);

                    if (failCallback != null)
                    {
                        failCallback(111, LocalizeReader.GetString("Error_General"), errorMsg, string.Empty);
                    }

                    yield break;
                }

                if (GetSceneData(sceneId, newerVersion).fullSize > 0)
                {
                    if (successCallback != null)
                    {
                        successCallback();
                    }
                    yield break;
                }
            }

            // From here on, sceneDataInUse is the single model that gets the measured sizes and is
            // saved at the end.
            SceneDataModel sceneDataInUse;
            if (sceneId >= 0)
            {
                sceneDataInUse = GetSceneData(sceneId, newerVersion);
            }
            else
            {
                sceneDataInUse = this.sceneModelAllScene;
            }


            //------ start get size
            yield return null;
            HashSet<int> sourceIdSet = GetMediaSourceIds(sceneDataInUse, true);
            Debug.Log("SceneDataManager.RetrieveFullFileSize_Coroutine(), ready to retrieve the full size of these sources. sceneId=" + sceneId + " newerVersion=" + newerVersion + "\r\n sourceIdSet=" + sourceIdSet.EnumerableToString(false));
            // The URLs are copied into an array so that the request and both GetSize calls see the
            // same list.
            string[] urlsCopy = new List<string>(GetMediaSourceSetUrls(sourceIdSet)).ToArray();
            IEnumerator sizeRequest = UrlSizeManager.RequestUrlSizeCoroutine(urlsCopy);
            // The size request is stepped by hand one frame at a time until MoveNext returns
            // false; its results are read afterwards from UrlSizeManager by URL.
            while (sizeRequest.MoveNext())
            {
                yield return null;
            }

            yield return null;
            float totalSize = UrlSizeManager.GetSize(urlsCopy);

            // A total of zero or less counts as a failed request. The fail callback gets code 202
            // and nothing is saved, so fullSize stays as it was and a later call will try again.
            if (totalSize > 0)
            {
                sceneDataInUse.SetFullSize(totalSize);
                successMark = true;
            }
            else
            {
                successMark = false;

                if (failCallback != null)
                {
                    failCallback(202, LocalizeReader.GetString("Error_InternetNotAvailable"), "SceneDataManager.RetrieveFullFileSize() has error. Retrieve size failed. Check Internet.", string.Empty);
                }

                yield break;
            }

            //------ get size of "not downloaded"
            yield return null;
            // Each URL is checked on its own, so notDownloadedSize adds up only the files still
            // missing. With URLs of 100 and 50 where only the first is downloaded, fullSize is 150
            // and notDownloadedSize is 50.
            List<string> notDownloadedUrls = new List<string>();
            foreach (string url in urlsCopy)
            {
                if (!FileDownloader.AreFilesDownloaded(new string[] { url }))
                {
                    notDownloadedUrls.Add(url);
                }
            }
            sceneDataInUse.notDownloadedSize = UrlSizeManager.GetSize(notDownloadedUrls.ToArray());

            yield return null;

            // The success callback runs before SaveSceneData, so code in the callback sees the new
            // sizes in memory before they are saved.
            if (successMark && successCallback != null)
            {
                successCallback();
            }

            SaveSceneData(sceneDataInUse);
        }


        /// <summary>
        /// Downloads the newer version of the scene when one exists. A repeated call for a scene
        /// already downloading starts nothing new and only replaces that session's callbacks, so
        /// earlier callers are no longer notified.
        /// </summary>
        public override void DownloadScene(int sceneId, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            bool newerVersion = SceneExist(sceneId, true);
            SceneDataModel usedModel = GetSceneData(sceneId, newerVersion);

            if (usedModel == null)
            {
                string errorMsg = "SceneDataManager.DownloadScene() scene not found! id=" + sceneId + " newer version exist=" + newerVersion;
                Debug.LogError(errorMsg);

                if (failCallback != null)
                {
                    failCallback(112, LocalizeReader.GetString("Error_General"), errorMsg, string.Empty);
                }

                return;
            }

            if (IsSceneDownloading(sceneId))
            {
                sceneDownloadSessionDict[sceneId].ResetCallbacks(successCallback, failCallback);
            }
            else
            {
                // StartCoroutine runs the coroutine up to its first yield before returning, so the
                // session is stored only after that. The coroutine must not read its dictionary
                // entry before it yields.
                sceneDownloadSessionDict[sceneId] = new SceneDownloadSession(AppManager.instance.StartCoroutine(DownloadScene_Coroutine(usedModel)), successCallback, failCallback);
                sceneDownloadSessionDict[sceneId].isNewScene = newerVersion;
            }
        }

        /// <summary>
        /// Builds one downloader per URL, weights each by size, checks storage and total size, then
        /// polls the downloaders until all finish. On success it records the scene as complete and
        /// calls the success callback; on every path it removes the session and releases the sleep
        /// key.
        /// </summary>
        private IEnumerator DownloadScene_Coroutine(SceneDataModel usedModel)//this code only focus on downloading scene and register these files
        {
            bool success = true;
            int sceneId = usedModel.id;
            AppManager.SetPreventSleep(true, typeof(SceneDataManager).Name + "_" + sceneId);
            HashSet<int> necessaryResources = GetMediaSourceIds(usedModel, true);

            Debug.Log("SceneDataManager.DownloadScene_Coroutine() start download media id=" + sceneId + " fullSize=" + usedModel.fullSize + "\r\n files to be download=\r\n" + GetMediaSourceSetUrls(necessaryResources).EnumerableToString(true));
            // This yield lets DownloadScene store the session in the dictionary; the lines below
            // index it by sceneId.
            yield return null;

            sceneDownloadSessionDict[sceneId].mediaSourceInDownloading = necessaryResources;

            if (usedModel.fullSize == 0)
            {
                Debug.LogWarning("SceneDataManager.DownloadScene_Coroutine() media source files size is not retrieved, will do this later.");
            }

            // If fullSize has not been measured yet, every weight below comes out zero and is
            // corrected after the size is retrieved.
            float totalFileSize = usedModel.fullSize;
            foreach (int m in necessaryResources)
            {
                // Id 0 is skipped here, just as GetMediaSourceUrlGroup treats id 0 as a missing
                // source.
                if (m == 0) continue;
                string[] downloadingUrlGroup = GetMediaSourceUrlGroup(m);

                foreach (string url in downloadingUrlGroup)
                {
                    if (string.IsNullOrEmpty(url))
                    {
                        Debug.LogError("SceneDataManager.DownloadScene_Coroutine() current url is empty. sceneid=" + sceneId + "mediaid=" + m);
                        continue;
                    }

                    float currentSize = UrlSizeManager.GetSize(new string[] { url });
                    // Weight is the URL's share of the scene's full size; a 30 URL in a 120 scene
                    // gets 0.25.
                    float currenWeight = totalFileSize == 0 ? 0 : 1.0f * currentSize / totalFileSize;
                    sceneDownloadSessionDict[sceneId].weightList.Add(currenWeight);
                    sceneDownloadSessionDict[sceneId].downloaderList.Add(DownloadUrl(url));
                }
            }

            // The nested coroutine is awaited with no callbacks. If it fails, fullSize stays zero
            // and the total-size check below reports the failure.
            if (usedModel.fullSize == 0)
            {
                yield return RetrieveFullFileSize_Coroutine(sceneId, SceneExist(sceneId, true), null);
            }

            totalFileSize = usedModel.fullSize; //after full size is retrieved, update it.

            // weightList and downloaderList were filled together, so index i refers to the same
            // URL in both.
            for (int i = 0; i < sceneDownloadSessionDict[sceneId].weightList.Count; ++i)//this count equals url count
            {
                //this file's size info is probably not retrieved at that time, use this method to correct
                if (sceneDownloadSessionDict[sceneId].weightList[i] == 0)
                {
                    // Recomputed against the size just retrieved; a URL whose own size is still
                    // unknown keeps a weight of zero and adds nothing to progress.
                    sceneDownloadSessionDict[sceneId].weightList[i] = 1.0f * UrlSizeManager.GetSize(new string[] { sceneDownloadSessionDict[sceneId].downloaderList[i].url }) / totalFileSize;
                }
            }

            yield return null;

            // Storage needs a 10% margin over the missing size plus one: with notDownloadedSize of
            // 200 the check asks for at least 221.1 free. Then a total size of zero or less fails
            // with code 202. Either failure skips the polling loop.
            if (AppManager.GetAvailableStorageSpaceMB() < (usedModel.notDownloadedSize + 1f) * 1.1f)
            {
                success = false;

                if (sceneDownloadSessionDict[sceneId].failCallback != null)
                {
                    sceneDownloadSessionDict[sceneId].failCallback(1, LocalizeReader.GetString("Error_Storage_NotEnough"), "DownloadScene_Coroutine() not enough storage space.", string.Empty);
                }
            }
            else if (totalFileSize <= 0)
            {
                success = false;

                if (sceneDownloadSessionDict[sceneId].failCallback != null)
                {
                    sceneDownloadSessionDict[sceneId].failCallback(202, LocalizeReader.GetString("Error_InternetNotAvailable"), "DownloadScene_Coroutine() total full file size is 0 or unretrievable, happened on file retrieving total file size. sceneid=" + sceneId, string.Empty);
                }
            }
            else
            {
                yield return null;
                bool finished = false;
                // Each pass sums the weighted progress of all downloaders and repeats every 0.1 s
                // real time until every downloader reports finished, even after one has failed.
                while (!finished)
                {
                    finished = true;
                    float newProgress = 0;

                    for (int i = 0; i < sceneDownloadSessionDict[sceneId].weightList.Count; i++)
                    {
                        FileDownloader currentDownloader = sceneDownloadSessionDict[sceneId].downloaderList[i];

                        if (!currentDownloader.finished)
                        {
                            finished = false;
                        }

                        // The success flag lets only the first failed downloader trigger the fail
                        // callback (code 203); later errors are ignored, but their files are still
                        // waited for.
                        if (currentDownloader.HasError() && success)
                        {
                            success = false;

                            if (sceneDownloadSessionDict[sceneId].failCallback != null)
                            {
                                sceneDownloadSessionDict[sceneId].failCallback(203, LocalizeReader.GetString("Error_Internet_FileDownload_Fail"), "DownloadScene_Coroutine() url download failed, reason: " + currentDownloader.errorMessage + "\r\n url=" + currentDownloader.url, string.Empty);
                            }
                            yield return null;
                        }

                        // Progress is the weighted sum: with weights 0.75 and 0.25 and downloader
                        // progress 40 and 100, the sum is 30 + 25 = 55.
                        newProgress += 1.0f * sceneDownloadSessionDict[sceneId].downloaderList[i].progress * sceneDownloadSessionDict[sceneId].weightList[i];

                        // One frame per URL, so a single pass over n URLs takes at least n frames
                        // plus the 0.1 s wait.
                        yield return null;    //wait for other element's information to be retrieved.
                    }

                    // Truncated to an int, so 54.9 is reported as 54 until the final value of 100
                    // is set.
                    sceneDownloadSessionDict[sceneId].currentProgress = (int)newProgress;

                    yield return new WaitForSecondsRealtime(0.1f);

                    //--wait until all url finished
                }

                // Set once every downloader has finished, whatever the weighted sum reached.
                sceneDownloadSessionDict[sceneId].currentProgress = 100;
            }

            yield return new WaitForSecondsRealtime(0.1f);    //wait for the progress to reach 100

            // DownloadScene_CompleteSuccess runs before the success callback, so the callback sees
            // the scene recorded as complete.
            if (success)
            {
                DownloadScene_CompleteSuccess(usedModel);

                if (sceneDownloadSessionDict[sceneId].successCallback != null)
                {
                    sceneDownloadSessionDict[sceneId].successCallback();
                }
            }

            // The session is removed on both success and failure, so a new DownloadScene call for
            // this scene starts a fresh session.
            sceneDownloadSessionDict.Remove(sceneId);

            yield return null;
            AppManager.SetPreventSleep(false, typeof(SceneDataManager).Name + "_" + sceneId);
        }

        /// <summary>
        /// Returns 0 both for a scene that is not downloading and for a session that has not
        /// reported progress yet.
        /// </summary>
        public override int DownloadScene_GetProgress(int sceneId)
        {
            if (!sceneDownloadSessionDict.ContainsKey(sceneId) || sceneDownloadSessionDict[sceneId] == null)
            {
                return 0;
            }
            else
            {
                return sceneDownloadSessionDict[sceneId].currentProgress;
            }
        }

        /// <summary>
        /// Expects a running session for sceneId; the dictionary indexer throws when there is none.
        /// URLs of a media source are cancelled only when no other session lists that source, so
        /// shared files keep downloading.
        /// </summary>
        public override void CancelDownloadScene(int sceneId)
        {
            //stop coroutine
            AppManager.instance.StopCoroutine(sceneDownloadSessionDict[sceneId].downloadCoroutine);
            sceneDownloadSessionDict[sceneId].downloadCoroutine = null;
            Debug.Log("SceneDataManager.CancelDownloadScene(), Canceling scene download, sceneId=" + sceneId);
            //-- search for each url, cancel it
            foreach (int mid in sceneDownloadSessionDict[sceneId].mediaSourceInDownloading)
            {
                //first, make sure this media id is not used by another downloading session
                bool findOtherSessionMediaFile = false;
                // Another session that shares this media source keeps the source's URLs alive, so
                // the cancel is skipped for them.
                foreach (KeyValuePair<int, SceneDownloadSession> item in sceneDownloadSessionDict)
                {
                    if (item.Key == sceneId) continue;

                    SceneDownloadSession sds = item.Value;
                    if (sds.mediaSourceInDownloading.Contains(mid))
                    {
                        findOtherSessionMediaFile = true;
                        break;
                    }
                }

                if (!findOtherSessionMediaFile)
                {
                    string[] urlGroup = GetMediaSourceUrlGroup(mid);

                    foreach (string url in urlGroup)
                    {
                        FileDownloader.CancelDownload(url);
                    }
                }
            }

            // Cancelling removes the session and releases the sleep key here, because the stopped
            // coroutine never reaches its own cleanup.
            sceneDownloadSessionDict.Remove(sceneId);



            AppManager.SetPreventSleep(false, typeof(SceneDataManager).Name + "_" + sceneId);
        }

        #endregion

        #region data I/O

        protected override void SaveSceneListData()
        {
            sceneListSaveData.SaveData();
        }

        protected override SceneListData LoadSceneListData()
        {
            return SavableData<SceneListData>.LoadData(new SceneListData(hubName), true);
        }

        protected override void SaveMediaSourceData()
        {
            mediaSourceListSaveData.SaveData();
        }

        protected override MediaSourceDataCollection LoadMediaSourceData()
        {
            return SavableData<MediaSourceDataCollection>.LoadData(true);
        }

        protected override void SaveSceneData(SceneDataModel sdm)
        {
            sdm.SaveData();
        }

        /// <summary>
        /// Loads the models of the current list with the flag true and the new list with the flag
        /// false. A model that fails to load is left out and flags the list to be reapplied and
        /// saved without it.
        /// </summary>
        protected override void LoadAllSceneData()
        {
            bool apply = false;
            HashSet<int> cancelDownloadScenes = new HashSet<int>();
            //load available scene

            foreach (int sceneId in sceneListSaveData.sceneList)
            {
                // A null result means the model could not be loaded; the scene is left out of
                // sceneDataDict and apply is set.
                SceneDataModel sdm = SavableData<SceneDataModel>.LoadData(new SceneDataModel(sceneId, true), false);

                if (sdm != null)
                {
                    sceneDataDict.Add(sceneId, sdm);
                }
                else
                {
                    apply = true;
                }
            }

            if (sceneListSaveData.newSceneList != null)
            {
                foreach (int sceneId in sceneListSaveData.newSceneList)
                {
                    SceneDataModel sdm = SavableData<SceneDataModel>.LoadData(new SceneDataModel(sceneId, false), false);

                    if (sdm != null)
                    {
                        newSceneDataDict.Add(sceneId, sdm);
                    }
                    else
                    {
                        apply = true;
                    }
                }
            }
            //else keeps empty

            foreach (SceneDataModel sdm in sceneDataDict.Values)
            {
                // A scene marked as downloaded but missing files is unmarked and deleted. This is
                // skipped for the start scene and when DataContainer.instance.enableStreaming is
                // on.
                if (sdm.userDownloaded && !IsScenePlayable(sdm) && sdm.id != startSceneId && !DataContainer.instance.enableStreaming)
                {
                    Debug.LogError("SceneDataManager.LoadAllSceneData() scene is downloaded but not all assets are download, they'll be deleted. scene id=" + sdm.id);
                    sdm.userDownloaded = false;
                    cancelDownloadScenes.Add(sdm.id);
                }
            }

            if (cancelDownloadScenes.Count > 0)
            {
                foreach (int sceneId in cancelDownloadScenes)
                {
                    DeleteScene(sceneId, false);    //false means we not need to cancel scene OK status here
                }
            }

            // Runs only when at least one listed scene failed to load, so the saved list is
            // rewritten only in that case.
            if (apply)
            {
                ApplySceneListData();
                SaveSceneListData();
            }
        }

        protected override void DeleteSceneData(SceneDataModel sdm)
        {
            sdm.DeleteData();
        }

        /// <summary>
        /// restore used space.
        /// </summary>
        protected override void DeleteResources(params int[] resourceIds)
        {
            // Removes the cached files for every URL the source has, across all qualities, not
            // only the group currently chosen.
            foreach (int resourceId in resourceIds)
            {
                CacheManager.RemoveItems(GetMediaSourceAllUrl(resourceId));
            }
        }

        #endregion

        /// <summary>
        /// Each URL is cached through CacheManager, and the coroutine runs on AppManager.instance;
        /// the returned FileDownloader is what the progress loop polls.
        /// </summary>
        private FileDownloader DownloadUrl(string url)    //key: url
        {
            return CacheManager.CacheUrl(url, AppManager.instance);
        }


        /// <summary>
        /// requireRaw is passed as useCustomQuality with the default raw quality, so true returns
        /// the cached path of the raw file and false the one for the quality normally chosen.
        /// </summary>
        public override string GetMediaSourceMainFilePath(int sourceId, bool requireRaw = false, bool withPrefix = false)
        {
            return CacheManager.GetCachedFilePath(GetMediaSourceMainUrl(sourceId, requireRaw), withPrefix);
        }

        /// <summary>
        /// The first URL of the chosen group is treated as the main file; a missing source or an
        /// empty group gives an empty string.
        /// </summary>
        public override string GetMediaSourceMainUrl(int sourceId, bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw)
        {
            string[] urlGroup = GetMediaSourceUrlGroup(sourceId, useCustomQuality, customQuality);

            if (urlGroup.Length > 0)
            {
                return urlGroup[0];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Id 0 and unknown ids return an empty array. The editor warning appears only on the first
        /// call for each id, because HashSet.Add returns false for an id it already holds.
        /// </summary>
        public override string[] GetMediaSourceUrlGroup(int sourceId, bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw)
        {
            if (sourceId == 0 || !mediaSourceDict.ContainsKey(sourceId))
            {
                bool firstNotExistCall = mediaSourceNotExistIdSet.Add(sourceId);

                if (Application.isEditor && firstNotExistCall)
                {
                    Debug.LogWarning("SceneDataManager.GetMediaSourceUrlGroup() sourceId doesn't exist! id=" + sourceId);
                }

                return new string[] { };
            }

            return mediaSourceDict[sourceId].GetAppropriateURLGroup(useCustomQuality, customQuality);
        }

        /// <summary>
        /// Same missing-id handling as GetMediaSourceUrlGroup, sharing the same set of ids already
        /// warned about, but returns the URLs of all qualities.
        /// </summary>
        public override string[] GetMediaSourceAllUrl(int sourceId)
        {
            if (sourceId == 0 || !mediaSourceDict.ContainsKey(sourceId))
            {
                bool firstNotExistCall = mediaSourceNotExistIdSet.Add(sourceId);

                if (Application.isEditor && firstNotExistCall)
                {
                    Debug.LogWarning("SceneDataManager.GetMediaSourceAllUrl() sourceId doesn't exist! id=" + sourceId);
                }

                return new string[] { };
            }

            return mediaSourceDict[sourceId].GetAllUrls();
        }


        #region container class
        /// <summary>
        /// Holds the state of one scene's download. downloadCoroutine is cleared on cancel, and
        /// mediaSourceInDownloading is set only once the coroutine passes its first yield.
        /// </summary>
        class SceneDownloadSession
        {
            public Coroutine downloadCoroutine;
            public bool isNewScene;
            public HashSet<int> mediaSourceInDownloading;

            public int currentProgress;
            public Action successCallback;
            public ErrorCallbackDel failCallback;
            /// <summary>
            /// Kept parallel to weightList, one entry per URL in the order the URLs were queued.
            /// </summary>
            public List<FileDownloader> downloaderList;
            public List<float> weightList;

            public SceneDownloadSession(Coroutine newCoroutine, Action _successCallback, ErrorCallbackDel _failCallback = null)
            {
                downloadCoroutine = newCoroutine;
                ResetCallbacks(_successCallback, _failCallback);
                downloaderList = new List<FileDownloader>();
                weightList = new List<float>();
            }

            public void ResetCallbacks(Action _successCallback, ErrorCallbackDel _failCallback = null)
            {
                successCallback = _successCallback;
                failCallback = _failCallback;
            }
        }
        #endregion

    }
}
