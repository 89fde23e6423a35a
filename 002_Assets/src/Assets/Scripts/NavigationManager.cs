/*
 * Process-wide navigation controller built as a singleton in the static constructor, with every
 * public static method forwarding to that one instance. It keeps a stack of previously shown scene
 * ids for back navigation, reacts to the Escape key, and picks which Unity scene renders a
 * selected scene from its media, view and stereo types. Loading runs CanStartLoadScene (optional
 * check), StartLoadScene (validate and pick stream or local data), StartLoadScene_Prepare (push
 * history, store the selection, pick refresh, in-place load or full switch), then a coroutine on
 * AppManager. ClearData empties pools, memory cache, downloads and the stack on hub changes and
 * app exit.
 */
using  GalvaRio;
using  GalvaRio.Network;
using  PanoramaVideoDemo.Analytics;
using  PanoramaVideoDemo.Model;
using  PanoramaVideoDemo.Service;
using  PanoramaVideoDemo.UI;
using  System;
using  System.Collections;
using  System.Collections.Generic;
using  UnityEngine;
using  UnityEngine.SceneManagement;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// handles scene loading, also for app exit event.
    /// </summary>
    public class NavigationManager
    {
        #region singleton instance

        /// <summary>
        /// Created once by the static constructor, so it exists before any static method runs.
        /// </summary>
        static NavigationManager instance;

        static NavigationManager()
        {
            instance = new NavigationManager();
        }

        #endregion

        #region events.event

        /// <summary>
        /// The constructor subscribes ClearData here, so AppExitCalled always clears shared data in
        /// addition to running any outside listeners.
        /// </summary>
        public event Action onAppExitEvent;

        #endregion

        #region public events

        /// <summary>
        /// One-shot handler for the next back press, set by the active screen. BackClicked runs it
        /// instead of navigating and then clears it.
        /// </summary>
        public Action BackOverrideAction;

        #endregion

        /// <summary>
        /// Ids of scenes left by forward navigation; BackToLastScene pops the most recent one.
        /// </summary>
        Stack<int> backStack;
        /// <summary>
        /// Set when the exit dialog is shown, so a second back press can quit. It is reset on every
        /// scene load and after the dialog is answered.
        /// </summary>
        bool exitDialogShowed;
        /// <summary>
        /// True from the start of a full scene switch until Unity reports the new scene loaded.
        /// While it is true, plain back presses are ignored.
        /// </summary>
        bool sceneIsLoading;

        private NavigationManager()
        {
            backStack = new Stack<int>();
            sceneIsLoading = false;
            // This subscription stays for the app's lifetime, since the singleton is never
            // replaced.
            SceneManager.sceneLoaded += SceneLoaded;
            onAppExitEvent += ClearData;
            Debug.Log("NavigationManager() instance created.");
        }

        /// <summary>
        /// Runs for every Unity scene load, including scenes loaded outside this class.
        /// </summary>
        void SceneLoaded(Scene newScene, LoadSceneMode loadMode)
        {
            exitDialogShowed = false;
            sceneIsLoading = false;
        }

        #region public static methods

        /// <summary>
        /// GetKeyUp is true only in the frame the key is released, so this must be polled every
        /// frame to catch each press.
        /// </summary>
        static bool IsBackClicked()
        {
            return Input.GetKeyUp(KeyCode.Escape);
        }

        /// <summary>
        /// Meant to be called from a per-frame update; each Escape release triggers one
        /// BackClicked.
        /// </summary>
        public static void Update_BackClick()
        {
            if (IsBackClicked())
            {
                instance.BackClicked();
            }
        }

        /// <summary>
        /// Records oldSceneId on the back stack so that a later back press returns to it.
        /// </summary>
        public static void DoSceneForward(int oldSceneId, int newSceneId)
        {
            instance.ProcessBackStack(oldSceneId, newSceneId);
        }

        public static void DoSceneBack()
        {
            instance.BackToLastScene();
        }

        /// <summary>
        /// Clears shared data, then reloads the prepare scene.
        /// </summary>
        public static void RestartHub()
        {
            instance.RestartCurrentHub();
        }

        /// <summary>
        /// Clears data and loads the project library scene, provided that scene is in the build.
        /// </summary>
        public static void ReturnToHubSelector()
        {
            instance.BackToHubSelector();
        }

        /// <summary>
        /// current scene UI manager register to call this
        /// </summary>
        ///<param name="newAction"> call this if current scene handles back press </param>
        public static void SetOverrideBackAction(Action newAction)
        {
            instance.BackOverrideAction = newAction;
        }

        /// <summary>
        /// current scene UI manager register to call this
        /// </summary>
        /// <param name="oldAction"> UI manager self </param>
        public static void UnsetOverrideBackAction(Action oldAction)
        {
            // The delegate equality check stops an older screen that unregisters late from
            // removing a handler registered by a newer screen.
            if (instance.BackOverrideAction == oldAction)
            {
                instance.BackOverrideAction = null;
            }
        }

        /// <summary>
        /// Raises onAppExitEvent, which always includes ClearData, each time it is called.
        /// </summary>
        public static void AppExitCalled()
        {
            if (instance.onAppExitEvent != null)
            {
                instance.onAppExitEvent.Invoke();
            }
        }


        /// <summary>
        /// see if we can load scene, use this first
        /// </summary>
        /// <param name="sceneId"> target scene id </param>
        /// <param name="canStream"> true -> return true if scene is streamable even not downloaded. no override when offlineMode is true. </param>
        public static bool CanStartLoadScene(int sceneId, bool canStream = false)
        {
            // With no DataContainer nothing can be checked, so loading is reported as impossible.
            if (DataContainer.instance == null) // for testing global manager
            {
                // unlock test scenario
                return false;
            }

            // Offline mode overrides the caller, so only downloaded data can qualify.
            if (DataContainer.instance.offlineMode)
            {
                canStream = false;
            }

            // selectedScene & selectedSceneStreaming
            SceneDataModel newScene = DataContainer.instance.sceneDataManager.GetSceneData(sceneId, false);

            // Only the non-streaming record is looked up; an unknown id returns false.
            if (newScene == null)
            {
                return false;
            }

            // supports only media's now, 2 photo, 3 video
            if (newScene.mediaType != MediaSourceType.image &&
                newScene.mediaType != MediaSourceType.video)
            {
                return false;
            }

            // check preconditions
            bool isStreaming = DataContainer.instance.enableStreaming && canStream;
            // Example: with streaming enabled globally and canStream true, the result is true even
            // for an uncached scene. With streaming off, the scene must pass IsScenePlayable.
            bool isPlayable = DataContainer.instance.sceneDataManager.IsScenePlayable(newScene, false);

            if (!isStreaming && !isPlayable)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// forward play api
        /// </summary>
        /// <param name="sceneId"> target scene id </param>
        /// <param name="useStream"> if false play "non-stream" version, if true play "stream" </param>
        /// <param name="startTime"> seconds, target start play time </param>
        /// <param name="processStack"> save current scene to navigation stack </param>
        public static void StartLoadScene(int sceneId, 
            bool useStream = false, 
            int startTime = 0, 
            bool processStack = true, 
            bool autoPlay = true, 
            SceneCommandModel overrideEndAction = null)
        {
            // ------ precondition
            if (DataContainer.instance == null) // for testing global manager
            {
                // unlock test scenario
                Debug.LogError("NavigationManager.StartLoadScene(): DataContainer.instance is null. Editor test?");
                return;
            }

            // Applies the same offline override as CanStartLoadScene, before the data record is
            // chosen.
            if (DataContainer.instance.offlineMode)
            {
                useStream = false;
            }

            // find scene
            if (!DataContainer.instance.sceneDataManager.SceneExist(sceneId, false))
            {
                Debug.LogError("NavigationManager.StartLoadScene() sceneId doesn't exist! id=" + sceneId);
                return;
            }

            // selectedScene & selectedSceneStreaming
            SceneDataModel newScene;
            // The streaming record is used only when it was requested and one exists for this id.
            // Otherwise the local record is used, whose existence SceneExist has just confirmed.
            if (useStream && DataContainer.instance.sceneDataManager.SceneExist(sceneId, true))
            {
                // has streaming data, use streaming
                newScene = DataContainer.instance.sceneDataManager.GetSceneData(sceneId, true);
            }
            else
            {
                // use data in sceneDataList
                newScene = DataContainer.instance.sceneDataManager.GetSceneData(sceneId, false);
            }

            // supports only media's now, 2 photo, 3 video
            if (newScene.mediaType != MediaSourceType.image &&
                newScene.mediaType != MediaSourceType.video)
            {
                Debug.LogError("NavigationManager.StartLoadScene(): no suitable scene. newScene.mediaType=" + newScene.mediaType);
                return;
            }

            // check preconditions
            bool isStreaming = DataContainer.instance.enableStreaming && useStream;
            // Playability is checked on whichever record was chosen, and streaming still needs the
            // global enableStreaming flag. If neither condition holds, nothing loads.
            bool isPlayable = DataContainer.instance.sceneDataManager.IsScenePlayable(newScene, false);

            if (!isStreaming && !isPlayable)
            {
                Debug.LogError("NavigationManager.StartLoadScene(): newScene is not yet completely cached. id=" + newScene.id);
                return;
            }

            // Passes isStreaming rather than useStream, so the stored selection records whether
            // streaming is actually in effect.
            instance.StartLoadScene_Prepare(newScene, isStreaming, startTime, processStack, autoPlay, overrideEndAction);
        }

        /// <summary>
        /// Runs after validation in StartLoadScene and decides how to show newScene relative to the
        /// scene currently selected in DataContainer.
        /// </summary>
        void StartLoadScene_Prepare(SceneDataModel newScene, 
            bool streaming = false, 
            int startTime = 0, 
            bool processStack = true, 
            bool autoPlay = true, 
            SceneCommandModel overrideEndAction = null)
        {
            // prepare some vars
            SceneDataModel oldScene = DataContainer.instance.sceneDataManager.GetSceneData(DataContainer.instance.selectedSceneId, false);

            // process stack, if current scene is not null
            if (oldScene == null || newScene.id == oldScene.id)
            {
                // No history entry is made when there is no previous scene or the same scene is
                // reloaded, so refreshing a scene never adds it to the back stack.
                processStack = false;
            }
            if (processStack)
            {
                // Goes through the public static DoSceneForward, which pushes the old id.
                DoSceneForward(oldScene.id, newScene.id);
            }

            // set to datacontainer, all modules may use it
            Debug.Log("NavigationManager.StartLoadScene_Prepare(): Ready to play scene. " +
                "id=" + newScene.id + 
                " streaming=" + streaming +
                " version=" + newScene.version +
                " current=" + newScene.current);
            // Stored before any branch starts its coroutine. Every coroutine waits at least one
            // frame before touching the scene, so the new selection is already in place.
            DataContainer.instance.SetSelectedScene(newScene.id, streaming, startTime, autoPlay, overrideEndAction);

            // 1. if same scene, update scene now
            if (MediaSceneScriptBase.currentScene != null && oldScene != null && newScene.id == oldScene.id)
            {
                AppManager.instance.StartCoroutine(CurrentScene_RefreshCurrentScene());
            }
            // 2. if current scene can handle change, just call scene setup
            else if (MediaSceneScriptBase.currentScene != null && MediaSceneScriptBase.currentScene.CanDirectLoad(newScene))
            {
                AppManager.instance.StartCoroutine(CurrentScene_LoadNewScene());
            }
            // 3. do normal scene process
            else
            {
                // find corresponding scene
                string targetSceneName = string.Empty;

                // Sphere maps to the mono scene and Sphere_Stereo to the 3D one. Any other view
                // type falls back to stereoType, so a video with another view type and a
                // stereoType other than none goes to SCENE_NAME_VIDEO_3D. Other media types leave
                // the name empty.
                switch (newScene.mediaType)
                {
                    case MediaSourceType.image:
                        if (newScene.viewType == SceneViewType.v_Sphere)
                        {
                            targetSceneName = AppConstant.SCENE_NAME_IMAGE;
                        }
                        else if (newScene.viewType == SceneViewType.v_Sphere_Stereo)
                        {
                            targetSceneName = AppConstant.SCENE_NAME_IMAGE_3D;
                        }
                        else
                        {
                            if (newScene.stereoType == SceneStereoType.none)
                            {
                                targetSceneName = AppConstant.SCENE_NAME_IMAGE;
                            }
                            else
                            {
                                targetSceneName = AppConstant.SCENE_NAME_IMAGE_3D;
                            }
                        }
                        break;
                    case MediaSourceType.video:
                        if (newScene.viewType == SceneViewType.v_Sphere)
                        {
                            targetSceneName = AppConstant.SCENE_NAME_VIDEO;
                        }
                        else if (newScene.viewType == SceneViewType.v_Sphere_Stereo)
                        {
                            targetSceneName = AppConstant.SCENE_NAME_VIDEO_3D;
                        }
                        else
                        {
                            if (newScene.stereoType == SceneStereoType.none)
                            {
                                targetSceneName = AppConstant.SCENE_NAME_VIDEO;
                            }
                            else
                            {
                                targetSceneName = AppConstant.SCENE_NAME_VIDEO_3D;
                            }
                        }
                        break;
                    default:
                        break;
                }

                // An empty name ends the method here, before any cache is touched and before
                // analytics is logged.
                if (string.IsNullOrEmpty(targetSceneName))
                {
                    Debug.LogError("NavigationManager.StartLoadScene_Prepare(): no suitable scene?? newScene.mediaType=" + newScene.mediaType);
                    return;
                }

                Debug.Log("NavigationManager.StartLoadScene_Prepare(): suitable scene found, unity scene name=" + targetSceneName + " newScene.mediaType=" + newScene.mediaType);

                // remove media cache
                if (oldScene != null)
                {
                    // Removes from memory only the old scene's URLs that the new scene does not
                    // use. For example, old {a, b} and new {b, c} remove just a, so shared media
                    // stay cached.
                    HashSet<string> urlsToBeRemoved = DataContainer.instance.sceneDataManager.GetMediaSourceSetUrlsFromSceneData(oldScene, false);
                    if (urlsToBeRemoved != null && urlsToBeRemoved.Count > 0)
                    {
                        HashSet<string> urlsToKeep = DataContainer.instance.sceneDataManager.GetMediaSourceSetUrlsFromSceneData(newScene, false);
                        urlsToBeRemoved.ExceptWith(urlsToKeep);
                        CacheManager.RemoveMemoryCache(new List<string>(urlsToBeRemoved).ToArray());
                    }
                }

                // When this feature switch is on, the whole memory cache is cleared on every full
                // scene switch, after the selective removal above.
                if (AppFeatureOption.FEATURE_SWITCH_ALWAYSCLEARCACHE)
                {
                    CacheManager.ClearAllMemoryCache(true);
                }

                AppManager.instance.StartCoroutine(StartLoadScene_LoadCoroutine(newScene, targetSceneName));
            }

            // All three paths reach this line, so same-scene refreshes and in-place loads are
            // logged too.
            AppAnalytic.LogScene(newScene.name);
        }

        /// <summary>
        /// Waits one frame, then asks the open scene script to refresh itself with the selection
        /// stored in DataContainer.
        /// </summary>
        IEnumerator CurrentScene_RefreshCurrentScene()
        {
            yield return null;
            MediaSceneScriptBase.currentScene.RefreshCurrentScene();
        }

        IEnumerator CurrentScene_LoadNewScene()
        {
            yield return null;
            MediaSceneScriptBase.currentScene.LoadNewScene();
        }

        /// <summary>
        /// sceneIsLoading is set before the first yield, so back presses are ignored for the whole
        /// switch until SceneLoaded resets it.
        /// </summary>
        IEnumerator StartLoadScene_LoadCoroutine(SceneDataModel selectedScene, string unitySceneName)
        {
            sceneIsLoading = true;
            yield return null;

            // some cleanup, mainly for video
            if (MediaSceneScriptBase.currentScene != null)
            {
                // The old scene script is closed first, and the coroutine polls isOpen each frame
                // until closing finishes. Only then is the Unity scene replaced.
                MediaSceneScriptBase.currentScene.CloseCurrentScene();
                while (MediaSceneScriptBase.currentScene.isOpen)
                {
                    yield return null;
                }
            }

            // update data usage
            selectedScene.AddWatchedCount();
            // The watch count is incremented and saved only on full scene switches, not on
            // refreshes or in-place loads.
            selectedScene.SaveData();

            // go scene
            SceneManager.LoadScene(unitySceneName);
        }

        /// <summary>
        /// Only the scene being left is pushed.
        /// </summary>
        void ProcessBackStack(int oldSceneId, int newSceneId)
        {
            backStack.Push(oldSceneId);
        }

        /// <summary>
        /// Back press priority: a registered override first, then ignoring presses during a scene
        /// switch, then history, then app-level handling that depends on the active Unity scene.
        /// </summary>
        void BackClicked()
        {
            // try scene back event
            if (BackOverrideAction != null)
            {
                // The override is cleared after it runs, so a screen must register again to catch
                // the next back press.
                BackOverrideAction();
                BackOverrideAction = null;
                return;
            }

            // exit from scene only
            if (sceneIsLoading)
            {
                return;
            }

            // is current scene
            bool success = BackToLastScene();
            // This branch runs only when the back stack is empty.
            if (!success)
            {
                // In the splash scene, back quits without asking.
                if (SceneManager.GetActiveScene().name.Equals(AppConstant.SCENE_NAME_SPLASH))
                {
                    // is app start, direct quit
                    BackClicked_ConfirmQuit(true);
                }
                else if (DataContainer.instance.enableMultiHub && 
                    !SceneManager.GetActiveScene().name.Equals(AppConstant.SCENE_NAME_PROJECT_LIBRARY))
                {
                    // is library, back to selector
                    BackToHubSelector();
                }
                else if (!exitDialogShowed)
                {
                    // show exit dialog
                    PersistantCanvas.ShowSimpleDialog(
                        PublisherPlatformService.publishApi.GetExitAppString(),
                        true,
                        BackClicked_ConfirmQuit);

                    // The next back press, while this flag holds, goes to the final branch below.
                    exitDialogShowed = true;
                }
                else // exitDialogShowed == true
                {
                    // press back twice to end app
                    if (PublisherPlatformService.publishApi.MultiBackExitApp())
                    {
                        // The second press quits only when the platform service allows multi-press
                        // exit; otherwise it does nothing.
                        BackClicked_ConfirmQuit(true);
                    }
                }
            }
        }

        /// <summary>
        /// Callback for the dialog and direct quit path. The flag resets on both answers, so a
        /// later back press shows the dialog again.
        /// </summary>
        void BackClicked_ConfirmQuit(bool confirm)
        {
            exitDialogShowed = false;

            if (confirm)
            {
                // quit
                Debug.Log("NavigationManager.BackClicked_ConfirmQuit() Application will quit.");
                Application.Quit();
            }
        }

        /// <summary>
        /// Pops before loading and passes processStack false, so going back does not push the scene
        /// just left; the current streaming flag is reused. The popped id is gone even if
        /// StartLoadScene then rejects it.
        /// </summary>
        bool BackToLastScene()
        {
            if (backStack.Count > 0)
            {
                Debug.Log("NavigationManager.BackToLastScene() backstack retrieve id=" + backStack.Peek());
                StartLoadScene(backStack.Pop(), DataContainer.instance.selectedSceneStreaming, 0, false);

                return true;
            }
            // else: already at scene, handles by BackClicked()
            return false;
        }

        /// <summary>
        /// CanStreamedLevelBeLoaded is false when the library scene is not in the build, which
        /// aborts the method before any data is cleared.
        /// </summary>
        void BackToHubSelector()
        {
            // only for multi-hub application, have backend to select different hubid
            if (!Application.CanStreamedLevelBeLoaded(AppConstant.SCENE_NAME_PROJECT_LIBRARY))
            {
                Debug.LogError("NavigationManager.BackToHubSelector() scene not found.");
                return;
            }
            ClearData();
            SceneManager.LoadScene(AppConstant.SCENE_NAME_PROJECT_LIBRARY);
        }

        /// <summary>
        /// Clears shared data, then loads the prepare scene asynchronously.
        /// </summary>
        void RestartCurrentHub()
        {
            ClearData();
            SceneManager.LoadSceneAsync(AppConstant.SCENE_NAME_PREPARE);
        }

        /// <summary>
        /// Shared teardown for hub changes and app exit. It also empties the back stack, so history
        /// from one hub does not carry into the next.
        /// </summary>
        void ClearData()
        {
            // make sure normal object pool are all clear
            ObjectPoolSystem.ClearObjectPooling();
            // clear all memory file
            CacheManager.ClearAllMemoryCache(true);
            // interrupt all downloading thread
            FileDownloader.StopAllDownload();
            backStack.Clear();
        }

        #endregion
    }

}
