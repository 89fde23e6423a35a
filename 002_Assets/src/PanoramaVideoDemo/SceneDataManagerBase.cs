/*
 * Keeps two versions of scene metadata, the current set and a pending set received from the
 * server, plus one media source dictionary shared by both. It decides when a pending scene
 * replaces its current version and which downloaded resources may be deleted. The constructor runs
 * InitManager, which loads the scene list, the media sources and the scene models through abstract
 * hooks. SetNewSceneCollectionData merges a server update, promotes pending scenes that need no
 * new download or are already playable, and deletes current scenes missing from the update. A
 * finished download goes through DownloadScene_CompleteSuccess, and DeleteScene removes resources
 * that no downloaded or downloading scene still protects. SceneDataManagerTest implements the
 * storage, download and playability hooks in memory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using System;
using GalvaRio;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Base class that owns all version and resource bookkeeping. Subclasses only supply storage,
    /// file deletion, URL lookup and playability checks through the abstract members.
    /// </summary>
    public abstract class SceneDataManagerBase
    {
        /// <summary>
        /// Current version of each scene, keyed by scene id. SceneExist treats a key mapped to null
        /// as a missing scene.
        /// </summary>
        protected Dictionary<int, SceneDataModel> sceneDataDict;
        /// <summary>
        /// Pending versions from the latest server update that are not yet promoted. An id can be
        /// in both dictionaries at once, and ApplyNewDictToCurrent moves an entry from here into
        /// sceneDataDict.
        /// </summary>
        protected Dictionary<int, SceneDataModel> newSceneDataDict;

        /// <summary>
        /// Synthetic model with id -1 whose linkedScenes holds every current scene id. GetSceneData
        /// returns it for any negative id. It is rebuilt only at the end of
        /// SetNewSceneCollectionData, so it stays null until the first update.
        /// </summary>
        protected SceneDataModel sceneModelAllScene;

        // Media source Data, which is considered a shard between versions.
        protected Dictionary<int, MediaSourceData> mediaSourceDict;

        protected HashSet<int> mediaSourceNotExistIdSet;

        // ========================
        protected string hubName;
        /// <summary>
        /// Persisted scene list holding startScene, newStartScene, sceneList and newSceneList. A
        /// newStartScene of 0 is how this class marks "no pending start scene change".
        /// </summary>
        protected SceneListData sceneListSaveData;
        /// <summary>
        /// Persisted wrapper for the media sources. Its dataDict is set back to mediaSourceDict
        /// before each SaveMediaSourceData call.
        /// </summary>
        protected MediaSourceDataCollection mediaSourceListSaveData;

        /// <summary>
        /// InitManager is virtual and is called from this base constructor. A subclass override
        /// therefore runs before the subclass constructor body, and it must not rely on anything
        /// that body sets.
        /// </summary>
        protected SceneDataManagerBase(string _hubName = null)
        {
            Debug.Log("Initiate SceneDataManagerBase, ctor called. _hubName=" + _hubName);
            hubName = _hubName;
            InitManager();
        }

        /// <summary>
        /// Reads through sceneListSaveData, so it is usable only while that object is loaded.
        /// ClearData sets it to null.
        /// </summary>
        protected int startSceneId { get { return sceneListSaveData.startScene; } }

        // ========================
        // Load or Save Data
        // Non-test Override: set up from server data
        // Test Override: dummy

        protected virtual void InitManager()
        {
            // Fresh dictionaries are created before the load hooks run, so LoadAllSceneData has an
            // empty sceneDataDict to fill.
            sceneDataDict = new Dictionary<int, SceneDataModel>();
            newSceneDataDict = new Dictionary<int, SceneDataModel>();
            mediaSourceDict = new Dictionary<int, MediaSourceData>();
            mediaSourceNotExistIdSet = new HashSet<int>();

            // Load Scene List Data
            sceneListSaveData = LoadSceneListData();
            // Load Source List Data
            mediaSourceListSaveData = LoadMediaSourceData();
            // Replaces the empty dictionary created above with the loaded collection's own
            // dictionary object. As a result, later AddMediaSourceData calls also change
            // mediaSourceListSaveData.dataDict.
            mediaSourceDict = mediaSourceListSaveData.dataDict;
            // Load Scene Data
            LoadAllSceneData();
        }

        /// <summary>
        /// Nulls both save objects and empties the dictionaries. Members that read
        /// sceneListSaveData, such as startSceneId, SetNewSceneCollectionData and ApplyStartScene,
        /// cannot run until it is assigned again. sceneModelAllScene is left as it was.
        /// </summary>
        public virtual void ClearData()
        {
            sceneListSaveData = null;
            mediaSourceListSaveData = null;
            sceneDataDict.Clear();
            newSceneDataDict.Clear();
            mediaSourceDict.Clear();
        }


        /// <summary>
        /// newVersion chooses which dictionary to check: false checks the current versions, true
        /// checks the pending ones. Nothing here falls back from one to the other.
        /// </summary>
        public bool SceneExist(int sceneId, bool newVersion = false)
        {
            if (!newVersion)
            {
                return sceneDataDict.ContainsKey(sceneId) && sceneDataDict[sceneId] != null;
            }
            return newSceneDataDict.ContainsKey(sceneId) && newSceneDataDict[sceneId] != null;
        }

        /// <summary>
        /// Get Scene Data, null if it doesn't exist
        /// </summary>
        public SceneDataModel GetSceneData(int sceneId, bool newVersion = false)
        {
            // Get Scene Data for all scene entry.
            if (sceneId < 0)
            {
                // Negative ids ignore newVersion and return the all-scene model, which may still
                // be null.
                return sceneModelAllScene;
            }

            if (!SceneExist(sceneId, newVersion))
            {
                return null;
            }

            if (!newVersion)
            {
                return sceneDataDict[sceneId];
            }

            return newSceneDataDict[sceneId];
        }

        /// <summary>
        /// Get Scene data by Id, also can set normally only retrieve current version scenes
        /// to TryNewVersion: firstly return new version for a scene, else return current version if exist.
        /// </summary>
        public SceneDataModel[] GetSceneDatas(int[] sceneIdArray, bool tryNewVersion = false)
        {
            // Results keep the input order and skip ids that are missing, so the array can be
            // shorter than the input and repeats duplicated ids. With tryNewVersion, each id falls
            // back to its current version on its own. For example, ids [3,5], where 3 is current
            // only and 5 is in both dictionaries, give [current 3, pending 5].
            List<SceneDataModel> result = new List<SceneDataModel>();
            for (int i = 0; i < sceneIdArray.Length; i++)
            {
                SceneDataModel sceneData = GetSceneData(sceneIdArray[i], tryNewVersion);
                if (tryNewVersion && sceneData == null)
                {
                    sceneData = GetSceneData(sceneIdArray[i]);
                }
                if (sceneData != null)
                {
                    result.Add(sceneData);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Get Model of scene that will be loaded.
        /// Used for preload scene.
        /// </summary>
        /// <param name="tryNewVersion"></param>
        /// <returns></returns>
        public SceneDataModel GetStartSceneData(bool tryNewVersion = false)
        {
            // Lookup order with tryNewVersion: pending newStartScene, then current newStartScene,
            // then pending startScene, then current startScene. Without tryNewVersion only the
            // last step runs. The result is null when none of these exists.
            SceneDataModel result = null;
            if (tryNewVersion)
            {
                result = GetSceneData(sceneListSaveData.newStartScene, true);
                if (result == null)
                {
                    result = GetSceneData(sceneListSaveData.newStartScene);
                }
                if (result == null)
                {
                    result = GetSceneData(startSceneId, true);
                }
            }
            if (result == null)
            {
                result = GetSceneData(startSceneId);
            }
            return result;
        }

        /// <summary>
        /// Get all Media Source Ids needed from a scene's sceneData and its linkedScenes.
        /// </summary>
        public HashSet<int> GetMediaSourceIds(SceneDataModel sceneData, bool trySearchNewScene = false)
        {
            HashSet<int> result = new HashSet<int>();
            if (sceneData == null)
            {
                return result;
            }

            // Seeds a set with the linked ids plus the scene's own id, so duplicates collapse.
            // Each model is then looked up again by id rather than read from the argument. Passing
            // the all-scene model therefore gathers the resources of every current scene, because
            // its links cover all current ids.
            HashSet<int> ids = new HashSet<int>(sceneData.linkedScenes);
            ids.Add(sceneData.id);

            foreach (var id in ids)
            {
                // A pending version is used only when requested and present for that id. Otherwise
                // the current version is used, and ids missing from both dictionaries add nothing.
                var useNewVersion = trySearchNewScene && SceneExist(id, true);
                // Get media Id of all this scene's related scene.
                SceneDataModel model = GetSceneData(id, useNewVersion);
                if (model != null)
                {
                    result.UnionWith(model.requiredResources);
                }
            }

            return result;
        }

        /// <summary>
        /// Get all Media Source Ids needed from all current scenes (comparing version for each scene).
        /// </summary>
        /// <returns></returns>
        public HashSet<int> GetAllMediaSourceIds(bool trySearchNewScene = false)
        {
            HashSet<int> result = new HashSet<int>();

            // Walks only the keys of the current dictionary, so a scene that exists only as a
            // pending version is not counted even with trySearchNewScene.
            foreach (var id in sceneDataDict.Keys)
            {
                var useNewVersion = trySearchNewScene && SceneExist(id, true);
                // Get media Id of all this scene's related scene.
                SceneDataModel model = GetSceneData(id, useNewVersion);
                if (model != null)
                {
                    result.UnionWith(model.requiredResources);
                }
            }
            return result;
        }

        /// <summary>
        /// Unions the URL group of each source id. Empty and null entries are removed after the
        /// union, so implementations that return a blank placeholder, such as the in-memory one,
        /// produce an empty set.
        /// </summary>
        public HashSet<string> GetMediaSourceSetUrls(IEnumerable<int> sourceIds)
        {
            HashSet<string> result = new HashSet<string>();
            foreach (var sourceId in sourceIds)
            {
                string[] res = GetMediaSourceUrlGroup(sourceId);
                if (res.Length > 0)
                {
                    result.UnionWith(res);
                }
            }
            result.Remove(string.Empty);
            result.Remove(null);
            return result;
        }

        /// <summary>
        /// Return all MediaSource data of querying scene and its links.
        /// </summary>
        public HashSet<string> GetMediaSourceSetUrlsFromSceneData(SceneDataModel sceneData, bool trySearchNewScene = false)
        {
            return GetMediaSourceSetUrls(GetMediaSourceIds(sceneData, trySearchNewScene));
        }

        /// <summary>
        /// An update exists exactly when a pending version is stored for the id.
        /// </summary>
        public bool HasSceneUpdate(int sceneId)
        {
            return SceneExist(sceneId, true);
        }

        /// <summary>
        /// Order matters here. Sources are merged first, then the start scene is set, pending
        /// models are stored, eligible ones are promoted, scenes absent from the update are
        /// deleted, everything is saved, and finally the all-scene model is rebuilt from the
        /// surviving current ids.
        /// </summary>
        public void SetNewSceneCollectionData(IEnumerable<SceneDataModel> newSceneDataCollection, int newStartSceneId, IEnumerable<MediaSourceData> newSourceDataCollection)
        {
            Debug.Log("SceneDataManager.SetNewSceneCollectionData() newStartSceneId=" + newStartSceneId);

            // set source/media data
            if (newSourceDataCollection != null)
            {
                // Sources are merged, not replaced. Entries missing from the update stay until
                // DeleteScene with eraseTrace removes them.
                AddMediaSourceData(newSourceDataCollection.ToArray());
            }

            // set start Id

            if (startSceneId == 0)
            {
                // A startSceneId of 0 means no start scene has been set yet, so the new id is
                // adopted directly. A different id is only stored as pending, and ApplyStartScene
                // promotes it once that scene is playable. An equal id clears any pending change.
                sceneListSaveData.startScene = newStartSceneId;
            }
            else if (startSceneId != newStartSceneId)
            {
                Debug.Log("SceneDataManager.SetNewSceneCollectionData() startScene has changed!");
                sceneListSaveData.newStartScene = newStartSceneId;
            }
            else
            {
                sceneListSaveData.newStartScene = 0;
            }

            // set SceneData
            if (newSceneDataCollection != null)
            {
                foreach (SceneDataModel newSceneData in newSceneDataCollection)
                {
                    // set model data corresponding value.
                    newSceneData.current = false;
                    // Incoming models always start as not current and not user-downloaded.
                    // Promotion later copies userDownloaded from the current version of the scene.
                    newSceneData.userDownloaded = false;

                    // if newSceneDataDict already has such data, delete no longer referenced data.
                    if (newSceneDataDict.ContainsKey(newSceneData.id))
                    {
                        // When a newer pending version replaces an older pending one, only the
                        // resources unique to the older version become deletion candidates.
                        // SafeDeleteResources still keeps those used by user-downloaded scenes.
                        // For example, older {1,2,3} and incoming {2,3,4} give {1}.
                        HashSet<int> removeIdSet = new HashSet<int>(newSceneDataDict[newSceneData.id].requiredResources);
                        removeIdSet.ExceptWith(newSceneData.requiredResources);
                        SafeDeleteResources(removeIdSet.ToArray());
                    }
                    newSceneDataDict[newSceneData.id] = newSceneData;

                    SaveSceneData(newSceneData);
                }
            }
            else
            {
                // A null collection is only logged. The promotion and save steps below still run,
                // but the removal of missing scenes is skipped.
                Debug.LogError("SceneDataManager.SetNewSceneCollectionData() newSceneData is null? shouldn't happen, check code!");
            }

            // Auto Replace Scene Data
            ApplyNewSceneData_ProcessNewScene();

            // Detect scene in currentSceneList not updated.
            if (newSceneDataCollection != null)
            {
                // Current ids absent from the update are deleted with eraseTrace. For example,
                // current {1,2,3} and update {2,3,4} delete scene 1. This runs after promotion, so
                // scenes just promoted are in the update and are never picked here.
                HashSet<int> sceneRemoveCheckList = new HashSet<int>(sceneDataDict.Keys);
                HashSet<int> currentIds = new HashSet<int>(newSceneDataCollection.Select(x => x.id));
                sceneRemoveCheckList.ExceptWith(currentIds);
                if (sceneRemoveCheckList.Count > 0)
                {
                    Debug.Log("SceneDataManager.SetNewSceneCollectionData() Detect Scenes not in new set, list=" + sceneRemoveCheckList.EnumerableToString());

                    foreach (var removingSceneId in sceneRemoveCheckList)
                    {
                        // Scenes are erased on both system only when no other scene require it.
                        DeleteScene(removingSceneId, true);
                    }
                }
            }

            // Saved after the deletions so the stored list matches the final dictionaries. The
            // source dictionary is assigned back before saving because the wrapper's dataDict is
            // what gets written.
            SaveSceneListData();
            // Process Sources
            mediaSourceListSaveData.dataDict = mediaSourceDict;
            SaveMediaSourceData();

            // create a sceneModel for all scene. set as: AllScene linked to all scene with ids.
            sceneModelAllScene = new SceneDataModel(-1, true);
            // Built after the deletions, so its links cover only the scenes that are still
            // current.
            sceneModelAllScene.linkedScenes.UnionWith(sceneDataDict.Keys);
        }

        /// <summary>
        /// Runs two passes. The first looks at ids present in both dictionaries and promotes the
        /// pending version when it adds nothing to download or is already playable with pending
        /// versions. The second promotes every id that has no current version, since there is
        /// nothing older to keep. Pending versions that still need a download stay pending until
        /// DownloadScene_CompleteSuccess.
        /// </summary>
        protected void ApplyNewSceneData_ProcessNewScene()
        {
            List<int> removeIdList = new List<int>();

            // Copy from scene that exist in current version
            foreach (int id in new List<int>(sceneDataDict.Keys))
            {
                SceneDataModel currentSceneData = sceneDataDict[id];
                if (newSceneDataDict.ContainsKey(id))
                {
                    SceneDataModel newSceneData = newSceneDataDict[id];
                    // Check Scene: if no new data required to download or playable.
                    // ==> then replace this scene's media Id since it's original media source
                    if (!SceneRequireNewDownload(currentSceneData, newSceneData) || IsScenePlayable(newSceneData, true))
                    {
                        newSceneData.userDownloaded = currentSceneData.userDownloaded;
                        // The keys were copied into a list above because ApplyNewDictToCurrent
                        // changes both dictionaries. Ids are only collected here and promoted
                        // together afterwards.
                        removeIdList.Add(id);
                    }
                }
            }
            // Promoting in one batch means the resources dropped by all these scenes are gathered
            // and passed to SafeDeleteResources in a single call.
            ApplyNewDictToCurrent(removeIdList.ToArray());

            // Change things to be used from server data to local
            foreach (int id in new List<int>(newSceneDataDict.Keys))
            {
                SceneDataModel newSceneData = newSceneDataDict[id];
                if (!sceneDataDict.ContainsKey(newSceneData.id))
                {
                    ApplyNewDictToCurrent(newSceneData.id);
                }
            }

            ApplyStartScene();
            ApplySceneListData();
            SaveSceneListData();
        }

        /// <summary>
        /// Ids without a pending version are ignored. For every other id, the pending model
        /// replaces the current one, is marked current, keeps userDownloaded from the old version,
        /// and is saved. Resources needed by the old version but not the new one are collected for
        /// deletion.
        /// </summary>
        protected void ApplyNewDictToCurrent(params int[] sceneIdArray)
        {
            HashSet<int> oldResourceSet = new HashSet<int>();
            foreach (int sceneId in sceneIdArray)
            {
                if (!SceneExist(sceneId, true))
                {
                    continue;
                }
                bool wasUserDownloaded = false;
                SceneDataModel sceneData = newSceneDataDict[sceneId];

                if (SceneExist(sceneId))
                {
                    SceneDataModel oldSceneData = sceneDataDict[sceneId];
                    // For example, an old version needing {1,2} and a new version needing {2,5}
                    // add {1} to the deletion candidates.
                    var removedResourceIdSet = new HashSet<int>(oldSceneData.requiredResources);
                    removedResourceIdSet.ExceptWith(sceneData.requiredResources);
                    oldResourceSet.UnionWith(removedResourceIdSet);

                    wasUserDownloaded = oldSceneData.userDownloaded;
                }

                // The pending model is handed to DeleteSceneData before it is marked current.
                // SaveSceneData below then writes it again as the current version.
                DeleteSceneData(sceneData);
                sceneData.current = true;
                if (wasUserDownloaded)
                {
                    sceneData.userDownloaded = true;
                }

                sceneDataDict[sceneId] = sceneData;
                newSceneDataDict.Remove(sceneId);

                SaveSceneData(sceneData);
            }

            if (oldResourceSet.Count > 0)
            {
                // Deletion waits until every id is moved, so the exclusion check in
                // SafeDeleteResources already sees the promoted models and their userDownloaded
                // flags.
                SafeDeleteResources(oldResourceSet.ToArray());
            }
        }

        /// <summary>
        /// Snapshots the keys of both dictionaries for storage. It must follow any dictionary
        /// change and come before SaveSceneListData.
        /// </summary>
        protected void ApplySceneListData()
        {
            sceneListSaveData.sceneList = new List<int>(sceneDataDict.Keys);
            sceneListSaveData.newSceneList = new List<int>(newSceneDataDict.Keys);
        }

        /// <summary>
        /// The pending start scene is promoted only when it has a current version that is playable,
        /// and the pending value is then reset to 0. Otherwise it stays pending for a later check.
        /// </summary>
        protected void ApplyStartScene()
        {
            if (!SceneExist(sceneListSaveData.newStartScene))
            {
                return;
            }
            if (IsScenePlayable(GetSceneData(sceneListSaveData.newStartScene)))
            {
                sceneListSaveData.startScene = sceneListSaveData.newStartScene;
                sceneListSaveData.newStartScene = 0;
            }
        }

        /// <summary>
        /// Marks the downloaded model as complete, then promotes its pending version together with
        /// those of its linked scenes. For example, downloading scene 4 that links {5,6} promotes
        /// pending versions of 4, 5 and 6 where they exist. If usedModel was a pending model, it is
        /// the same object that becomes current.
        /// </summary>
        protected void DownloadScene_CompleteSuccess(SceneDataModel usedModel)
        {
            usedModel.userDownloaded = true;
            usedModel.notDownloadedSize = 0;

            HashSet<int> applySceneIdSet = new HashSet<int>(usedModel.linkedScenes);
            applySceneIdSet.Add(usedModel.id);
            ApplyNewDictToCurrent(applySceneIdSet.ToArray());

            // The start scene is re-checked only when the downloaded scene is the pending start
            // scene.
            if (usedModel.id == sceneListSaveData.newStartScene)
            {
                ApplyStartScene();
            }
            ApplySceneListData();
            SaveSceneListData();

            // Only positive ids are saved, so the all-scene model with id -1 is never written.
            if (usedModel.id > 0)
            {
                SaveSceneData(usedModel);
            }
        }

        /// <summary>
        /// Delete specific scene model. if 'eraseTrace' then all trace of that scene's owned media source also be deleted.
        /// </summary>
        public void DeleteScene(int removeSceneId, bool eraseTrace = false)
        {
            // Needs a current version of the scene. An id with only a pending version is logged
            // and ignored.
            if (!SceneExist(removeSceneId))
            {
                Debug.LogError("SceneDataManager.DeleteScene(): Delete a Scene that is not exist? id=" + removeSceneId);
                return;
            }

            if (AppFeatureOption.LOG_SWITCH_SCENE_DELETE_DETAIL)
            {
                Debug.Log("SceneDataManager.DeleteScene(): ready to delete scene. removeSceneId=" + removeSceneId);
            }

            // 1. Excluded delete list: Get all that are userDownloaded or manually downloaded scenes and their link.
            HashSet<int> excludeIdSet = new HashSet<int>();
            // Step 1: every other current scene that is user-downloaded or downloading (checked
            // with indirect set to true) protects itself and all of its linked scenes. The scene
            // being removed never protects anything, even if it was downloaded.
            foreach (SceneDataModel model in sceneDataDict.Values)
            {
                if (model == null)
                {
                    continue;
                }

                if (model.id == removeSceneId)
                {
                    continue;
                }

                if (model.userDownloaded || IsSceneDownloading(model.id, true))
                {
                    excludeIdSet.UnionWith(model.linkedScenes);
                    excludeIdSet.Add(model.id);
                }
            }

            if (AppFeatureOption.LOG_SWITCH_SCENE_DELETE_DETAIL)
            {
                Debug.Log("SceneDataManager.DeleteScene(): following scenes id are manually downloaded or linked with manually downloaded scenes or is downloading (excluded removeSceneId): \r\n" + excludeIdSet.EnumerableToString());
            }

            // 2. Get resourceIds in Excluded delete list
            HashSet<int> excludeResourceIdSet = new HashSet<int>();
            // Protected resources come only from the current versions of the protected ids.
            foreach (int idInExcludedList in excludeIdSet)
            {
                if (SceneExist(idInExcludedList))
                {
                    excludeResourceIdSet.UnionWith(GetSceneData(idInExcludedList).requiredResources);
                }
            }
            if (AppFeatureOption.LOG_SWITCH_SCENE_DELETE_DETAIL)
            {
                Debug.Log("SceneDataManager.DeleteScene(): following resources id are within the manually downloaded scenes (excluded removeSceneId): \r\n" + excludeResourceIdSet.EnumerableToString());
            }

            //// 2. Generate a delete list contain:
            //// - all linked of deletingSceneId
            //// - remove contained ids.
            HashSet<int> deleteSceneIdList = new HashSet<int>(GetSceneData(removeSceneId).linkedScenes);
            deleteSceneIdList.Add(removeSceneId);

            if (AppFeatureOption.LOG_SWITCH_SCENE_DELETE_DETAIL)
            {
                Debug.Log("SceneDataManager.DeleteScene(): following scenes id are linked to removeSceneId: \r\n" + deleteSceneIdList.EnumerableToString());
            }

            deleteSceneIdList.ExceptWith(excludeIdSet);
            if (AppFeatureOption.LOG_SWITCH_SCENE_DELETE_DETAIL)
            {
                Debug.Log("SceneDataManager.DeleteScene(): following scenes id are linked to removeSceneId, but excluded with manually downloaded scenes and those who linked to them: \r\n" + deleteSceneIdList.EnumerableToString());
            }

            // 3. Get which resources are required within delete sceneData List.
            HashSet<int> removeResourceIdSet = new HashSet<int>();
            // The resources of both the current and pending versions of each candidate are
            // gathered. Protected resources are subtracted afterwards.
            foreach (int idInRemoveList in deleteSceneIdList)
            {
                if (SceneExist(idInRemoveList))
                {
                    removeResourceIdSet.UnionWith(GetSceneData(idInRemoveList).requiredResources);
                }

                if (SceneExist(idInRemoveList, true))
                {
                    removeResourceIdSet.UnionWith(GetSceneData(idInRemoveList, true).requiredResources);
                }

                // linked scenes stay: those dropped from the server set too are erased by their own call.
                if (eraseTrace && idInRemoveList == removeSceneId)
                {
                    // Removing from the dictionaries is allowed inside this loop because the loop
                    // walks deleteSceneIdList, not a dictionary.
                    if (SceneExist(idInRemoveList))
                    {
                        DeleteSceneData(GetSceneData(idInRemoveList));
                        sceneDataDict.Remove(idInRemoveList);
                    }

                    if (SceneExist(idInRemoveList, true))
                    {
                        DeleteSceneData(GetSceneData(idInRemoveList, true));
                        newSceneDataDict.Remove(idInRemoveList);
                    }
                }
            }
            // remove deletingResourceIds and those excluded Ids.
            removeResourceIdSet.ExceptWith(excludeResourceIdSet);

            Debug.Log("SceneDataManager.DeleteScene() removeResourceIds= \r\n" + removeResourceIdSet.EnumerableToString(true));

            // delete marked removeResources data
            DeleteResources(removeResourceIdSet.ToArray());

            if (eraseTrace)
            {
                //4. Erase Media source data here if erase reference.
                //- We do this here dues to there may be some sources that is not used yet exist in sourceDict, 
                // so SafeDeleteResources() might not remove it, and this sources have to be cleaned.
                // Sources that a remaining scene still requires stay.
                foreach (SceneDataModel model in sceneDataDict.Values.Concat(newSceneDataDict.Values))
                {
                    // Files were already deleted above, but a source's metadata entry is dropped
                    // only when no remaining current or pending model still requires it.
                    removeResourceIdSet.ExceptWith(model.requiredResources);
                }
                foreach (var sourceIdToRemove in removeResourceIdSet)
                {
                    mediaSourceDict.Remove(sourceIdToRemove);
                }
                mediaSourceListSaveData.dataDict = mediaSourceDict;
                SaveMediaSourceData();
            }

            // if simulate delete only, mark not userDownloaded.
            if (!eraseTrace)
            {
                // Without eraseTrace the model stays but loses userDownloaded, so it no longer
                // protects its links in later deletions. With eraseTrace the entry was removed
                // above, which is why this branch is skipped.
                sceneDataDict[removeSceneId].userDownloaded = false;
                SaveSceneData(sceneDataDict[removeSceneId]);
            }

            // 4. Apply Dict (Delete new Dict whose ids are in current Dict.)
            ApplyNewDictToCurrent(deleteSceneIdList.ToArray());
            // By this point the candidates' pending versions have replaced their current ones,
            // whose files were just deleted. The lists are then refreshed and saved.
            ApplySceneListData();
            SaveSceneListData();
        }

        /// <summary>
        /// Resets watch counts on current versions only, saving each scene after its reset.
        /// </summary>
        public void ClearAllSceneWatchCount()
        {
            foreach (var m in sceneDataDict.Values)
            {
                m.ClearWatchedCount();
                SaveSceneData(m);
            }
        }

        /// <summary>
        /// Inserts or overwrites each source by id, so when an id repeats in one call the last one
        /// wins.
        /// </summary>
        public void AddMediaSourceData(params MediaSourceData[] newSources)
        {
            foreach (var sourceModel in newSources)
            {
                // if id == 0, this is raw video source. 
                if (sourceModel.id == 0) continue;

                mediaSourceDict[sourceModel.id] = sourceModel;
            }
        }

        /// <summary>
        /// Uses a narrower exclusion than DeleteScene. Only user-downloaded current scenes and
        /// their links protect resources, and downloading scenes do not. For example, with
        /// downloaded scene 2 needing {7}, deleting {7,8} removes only 8.
        /// </summary>
        protected void SafeDeleteResources(params int[] deleteResourceIds)
        {
            // Check overlay from existing scene
            HashSet<int> excludedIdSet = new HashSet<int>();
            foreach (SceneDataModel model in sceneDataDict.Values)
            {
                if (model == null)
                {
                    continue;
                }

                if (model.userDownloaded)
                {
                    excludedIdSet.UnionWith(model.linkedScenes);
                    excludedIdSet.Add(model.id);
                }
            }
            HashSet<int> excludedResourceId = new HashSet<int>();
            foreach (int idInExcludedList in excludedIdSet)
            {
                if (SceneExist(idInExcludedList))
                {
                    excludedResourceId.UnionWith(GetSceneData(idInExcludedList).requiredResources);
                }
            }

            HashSet<int> removeResourceIdSet = new HashSet<int>(deleteResourceIds);
            removeResourceIdSet.ExceptWith(excludedResourceId);
            if (removeResourceIdSet.Count > 0)
            {
                Debug.Log("SceneDataManager.SafeDeleteResources() removeResourceIds= \r\n" + removeResourceIdSet.EnumerableToString(true));
            }
            // Called even when nothing is left to delete, so DeleteResources can receive an empty
            // array.
            DeleteResources(removeResourceIdSet.ToArray());
        }

        // Static functions

        public static bool SceneRequireNewDownload(SceneDataModel oldModel, SceneDataModel newModel)
        {
            // Scene Require New DL iff 
            // 1. anyNewResource will be downloaded
            // 2. new scene will link to more scene, need download.

            // 1.
            HashSet<int> newResource = new HashSet<int>(newModel.requiredResources);
            // For example, old resources {1,2} and new {2,3} leave {3}, which already forces a
            // download.
            newResource.ExceptWith(oldModel.requiredResources);

            // 2.
            HashSet<int> newLink = new HashSet<int>(newModel.linkedScenes);
            newLink.ExceptWith(oldModel.linkedScenes);
            // A pending version that links back to the scene's own id is not counted as a new
            // link. For example, old scene 7 linking {8} and new links {7,8,9} leave {9}, so the
            // result is true. Download state is not consulted here.
            newLink.Remove(oldModel.id);
            if (newResource.Count > 0 || newLink.Count > 0)
            {
                return true;
            }
            return false;
        }

        // ========================
        // Abstract Functions. handdle resource io related specificly due to AB(network) and test(local) used different solution.
        public abstract bool IsScenePlayable(SceneDataModel sceneData, bool trySearchNewScene = false);
        public abstract bool IsSceneDownloading(int sceneId, bool indirect = false);
        public abstract bool AreAllScenesPlayable(bool trySearchNewScene = false);

        /// <summary>
        /// The success callback is expected once the scene's file sizes are known.
        /// </summary>
        public abstract void RetrieveFullFileSize(MonoBehaviour context, int sceneId, Action successCallback, ErrorCallbackDel failCallback = null);

        // Call DownloadScene: will cause downloadProgress to jump to 100 and set scene as current.
        public abstract void DownloadScene(int sceneId, Action successCallback, ErrorCallbackDel failCallback = null);
        // Call DownloadScene_Progress: Call frequently to post warning to user if bad network occur.
        public abstract int DownloadScene_GetProgress(int sceneId);
        // Call DownloadScene_CancelDownload: Cancel Both add-task in waiting list and current downloading
        public abstract void CancelDownloadScene(int sceneId);

        /// <summary>
        /// Storage hooks. The Load methods are called only from InitManager, and the Save methods
        /// are called after the matching state changes in the flows above.
        /// </summary>
        protected abstract void SaveSceneListData();
        protected abstract SceneListData LoadSceneListData();
        protected abstract void SaveMediaSourceData();
        protected abstract MediaSourceDataCollection LoadMediaSourceData();
        protected abstract void SaveSceneData(SceneDataModel sdm);
        protected abstract void LoadAllSceneData();
        protected abstract void DeleteSceneData(SceneDataModel sdm);
        /// <summary>
        /// Receives ids already filtered by the protection rules above, and may receive an empty
        /// array.
        /// </summary>
        protected abstract void DeleteResources(params int[] resourceIds);
        public abstract string GetMediaSourceMainFilePath(int sourceId, bool requireRaw = false, bool withPrefix = false);
        /// <summary>
        /// Get Url of target media source.
        /// </summary>
        /// <param name="sourceId">media source data to be read</param>
        /// <param name="useCustomQuality">use specified quality instead of user pref</param>
        /// <param name="customQuality">The quality that will be used when useCustomQuality='true'</param>
        public abstract string GetMediaSourceMainUrl(int sourceId, bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw);
        /// <summary>
        /// Get Urls of media Source, please notice there might be multiple Urls need to get from a single sourceId
        /// </summary>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public abstract string[] GetMediaSourceUrlGroup(int sourceId, bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw);
        /// <summary>
        /// Get Urls regradless media quality.
        /// </summary>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public abstract string[] GetMediaSourceAllUrl(int sourceId);
    }

    /// <summary>
    /// In-memory implementation. A media source counts as downloaded when its id is in
    /// mediaSourceDownloadedList, downloads finish at once, and saves only write log lines.
    /// </summary>
    public class SceneDataManagerTest : SceneDataManagerBase
    {
        public SceneDataManagerTest(string _hubName = null) : base(_hubName) { }

        /// <summary>
        /// These sets are created in the InitManager override. Because the base constructor runs
        /// that override, they exist as soon as construction returns.
        /// </summary>
        public HashSet<int> sceneDownloadedList { get; private set; }
        public HashSet<int> sceneDownloadingList { get; private set; }
        public HashSet<int> mediaSourceDownloadedList { get; private set; }

        public static SceneDataManagerTest CreateInstance(string _hubName = null)
        {
            return new SceneDataManagerTest(_hubName);
        }

        protected override void InitManager()
        {
            // The base load runs first, so its load hooks run before these sets exist and must not
            // touch them.
            base.InitManager();
            sceneDownloadedList = new HashSet<int>();
            sceneDownloadingList = new HashSet<int>();
            mediaSourceDownloadedList = new HashSet<int>();
        }

        public IEnumerable<int> GetSceneDataIdList()
        {
            // Returns the dictionary's live key collection, so it reflects later changes made by
            // the manager.
            return this.sceneDataDict.Keys;
        }
        public IEnumerable<int> GetNewSceneDataIdList()
        {
            return this.newSceneDataDict.Keys;
        }

        public IEnumerable<int> GetDownloadedMediaSourceIdList()
        {
            return this.mediaSourceDownloadedList;
        }

        public int GetStartSceneId()
        {
            return sceneListSaveData.startScene;
        }

        public int GetNewStartSceneId()
        {
            return sceneListSaveData.newStartScene;
        }

        /// <summary>
        /// True only if every resource of every current scene, using pending versions when asked,
        /// is marked downloaded. An empty resource set gives true.
        /// </summary>
        public override bool AreAllScenesPlayable(bool trySearchNewScene = false)
        {
            HashSet<int> data = GetAllMediaSourceIds(trySearchNewScene);
            foreach (var id in data)
            {
                if (!mediaSourceDownloadedList.Contains(id))
                {
                    return false;
                }
            }
            return true;
        }

        public override void DownloadScene(int sceneId, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            Debug.Log("SceneDataManagerTest.DownloadScene(): download scene. id=" + sceneId);
            // Prefers the pending version when one exists. sceneId must exist in one of the
            // dictionaries for the promotion step to have a model.
            SceneDataModel usedModel = GetSceneData(sceneId, SceneExist(sceneId, true));
            // Resources of the scene and of all its links are marked downloaded, using pending
            // versions where they exist, before promotion. IsScenePlayable then succeeds for the
            // promoted models.
            mediaSourceDownloadedList.UnionWith(GetMediaSourceIds(usedModel, true));

            DownloadScene_CompleteSuccess(usedModel);

            // Records the requested id after promotion has finished.
            sceneDownloadedList.Add(sceneId);

            if (successCallback != null)
            {
                successCallback();
            }
        }

        public override int DownloadScene_GetProgress(int sceneId)
        {
            // Downloads complete synchronously in DownloadScene, so progress is always reported as
            // finished.
            return 100;
        }

        public override bool IsSceneDownloading(int sceneId, bool indirect = false)
        {
            // Only checks whether the id is in the set; indirect has no effect here.
            return this.sceneDownloadingList.Contains(sceneId);
        }

        public override void CancelDownloadScene(int sceneId)
        {
            sceneDownloadingList.Remove(sceneId);
        }

        public override bool IsScenePlayable(SceneDataModel sceneData, bool trySearchNewScene = false)
        {
            // fail if scene lack of any media source.
            HashSet<int> data = GetMediaSourceIds(sceneData, trySearchNewScene);
            foreach (var id in data)
            {
                if (!mediaSourceDownloadedList.Contains(id))
                {
                    return false;
                }
            }
            return true;
        }

        public override void RetrieveFullFileSize(MonoBehaviour context, int sceneId, Action successCallback, ErrorCallbackDel failCallback = null)
        {
            // There is no remote size to fetch, so success is reported immediately.
            successCallback?.Invoke();
        }

        public override string ToString()
        {
            // Debug summary of both version lists, the start ids and the downloaded sources.
            return "sceneDataList= " + GetSceneDataIdList().EnumerableToString() +
                "\r\nnewSceneDataList= " + GetNewSceneDataIdList().EnumerableToString() +
                "\r\nstartScene= " + GetStartSceneId() + " newStartScene= " + GetNewStartSceneId() +
                "\r\nmediaSourceDownloadedList= " + GetDownloadedMediaSourceIdList().EnumerableToString();
        }

        protected override void DeleteResources(params int[] resourceIds)
        {
            // Removing an id only drops its downloaded mark. Any scene that still needs it becomes
            // unplayable until it is downloaded again.
            if (resourceIds.Length > 0)
            {
                Debug.Log("SceneDataManagerTest.DeleteResources(): resource deleted. list=" + resourceIds.EnumerableToString());
                foreach (int resourceId in resourceIds)
                {
                    mediaSourceDownloadedList.Remove(resourceId);
                }
            }
        }

        protected override void SaveSceneData(SceneDataModel sdm)
        {
            Debug.Log("SceneDataManagerTest.SaveSceneData(): scene data saved. id=" + sdm.id);
        }

        protected override void SaveSceneListData()
        {

            // Only logs the values that ApplySceneListData last stored. Nothing is persisted.
            Debug.LogFormat("SceneDataManagerTest.SaveSceneListData(): scene list data saved. \r\nstartScene={0}, newStartScene={1} \r\nsceneList={2} \r\nnewSceneList={3}",
                sceneListSaveData.startScene, sceneListSaveData.newStartScene, sceneListSaveData.sceneList.EnumerableToString(), sceneListSaveData.newSceneList.EnumerableToString());
        }

        protected override MediaSourceDataCollection LoadMediaSourceData()
        {
            // Starts with an empty source dictionary, which InitManager then adopts as
            // mediaSourceDict.
            return new MediaSourceDataCollection() { dataDict = new Dictionary<int, MediaSourceData>() };
        }
        protected override SceneListData LoadSceneListData()
        {
            return new SceneListData();
        }

        public override string GetMediaSourceMainFilePath(int sourceId, bool requireRaw = false, bool withPrefix = false)
        {
            // Blank paths and URLs stand for no file. GetMediaSourceSetUrls strips the blank
            // entries, so URL sets from this class are empty.
            return string.Empty;
        }
        public override string GetMediaSourceMainUrl(int sourceId, bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw)
        {
            return string.Empty;
        }
        public override string[] GetMediaSourceUrlGroup(int sourceId, bool useCustomQuality = false, MediaSourceQualityType customQuality = MediaSourceQualityType.type_raw)
        {
            return new string[] { string.Empty };
        }
        public override string[] GetMediaSourceAllUrl(int sourceId)
        {
            return new string[] { string.Empty };
        }

        protected override void DeleteSceneData(SceneDataModel sdm) { }
        /// <summary>
        /// Loads nothing, so sceneDataDict starts empty until the first SetNewSceneCollectionData
        /// call.
        /// </summary>
        protected override void LoadAllSceneData() { }
        protected override void SaveMediaSourceData() { }
    }

}
