/*
 * Drives the lifecycle of a media scene. Awake registers the instance as the current scene, sets
 * the stereo camera and prepares the error callback. Start reads the selected scene's data, builds
 * the media mesh, runs the scene's start command, lets the subclass load its media, then builds
 * the dynamic UI, menu and media interactions. A coroutine waits for pending loads before opening
 * the mesh, animation and UI. Closing hides the UI at once, waits for the close animation, then
 * closes the mesh and unloads the menu. Nearly every step reads usedMedia, so RefreshMediaInfo
 * must run before them.
 */
using GalvaRio;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using UnityEngine;
using PanoramaVideoDemo.MediaMesh;
using System.Collections;
using System.Collections.Generic;
using PanoramaVideoDemo.Service;
using UnityEngine.UI;
using PanoramaVideoDemo.UI;
using PanoramaVideoDemo.MediaInteractive;
using GalvaRio.Network;

namespace PanoramaVideoDemo
{
    public abstract class MediaSceneScriptBase : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened scene is the one held here.
        /// </summary>
        public static MediaSceneScriptBase currentScene { get; private set; }
        public bool isOpen { get; private set; }
        /// <summary>
        /// Subclasses override this; Awake uses it to switch the rig's stereo camera and
        /// LoadMediaMesh uses it to pick the mesh material.
        /// </summary>
        public virtual bool isStereo { get { return false; } }

        [SerializeField] protected MediaMeshAsset mediaMeshAssetObject = null;
        [SerializeField] protected MediaSceneOnOffAnim sceneOpenCloseAnim = null;
        [Space(10), SerializeField] protected Text errorText = null;

        protected PanoramaVideoDemo.Model.SceneDataModel usedMedia = null;
        /// <summary>
        /// Starts as the raw-quality URL and is replaced by the streaming-quality URL when
        /// streaming.
        /// </summary>
        protected string mediaFileUrl = null;
        /// <summary>
        /// Always derived from the raw-quality URL, before any streaming replacement.
        /// </summary>
        protected string mediaFileLocalPath = null;
        protected SceneViewType mediaViewType;

        protected ObjectInfo objectInfo = null;
        protected MediaMeshController meshController = null;
        protected MenuMediaListManager menuManager = null;
        protected DynamicSceneUIManager dynamicUIManager = null;
        protected MIManager mediaInteractiveManager = null;
        protected bool isMediaStreaming { get { return DataContainer.instance.selectedSceneStreaming; } }
        protected virtual TimeRef timeRef { get { return null; } }

        /// <summary>
        /// Count of asynchronous loads still pending; WaitForLoadFinish does not go on until it
        /// drops to zero or below.
        /// </summary>
        protected int loadingCount = 0;
        protected ErrorCallbackDel ErrorCallback;

        /// <summary>
        /// True when no AppManager exists, in which case RefreshMediaInfo builds a test environment
        /// instead of reading DataContainer.
        /// </summary>
        protected bool singleSceneDebug;
        protected virtual bool shouldFilePathWithPrefix { get { return true; } }

        /// <summary>
        /// Called by LoadNewScene after the mesh exists and the start command has run, and before
        /// the UI, menu and interactions are built.
        /// </summary>
        protected abstract void LoadSceneMedia();

        protected virtual void Awake()
        {
            currentScene = this;
            // Decided once here and read by RefreshMediaInfo on every load or refresh.
            singleSceneDebug = AppManager.instance == null;
            if (errorText != null) { errorText.enabled = false; }

            UserRigManager.instance.SetEnableStereoCamera(isStereo);

            ErrorCallback = new ErrorCallbackDel(SceneErrorReceived);

            objectInfo = GetComponent<ObjectInfo>();
            if (objectInfo != null) { objectInfo.SetInfo(true); }
        }

        protected void Start()
        {
            // Builds everything synchronously, then the coroutine opens the scene once all loads
            // report done.
            LoadNewScene();
            StartCoroutine(WaitForLoadFinish());
        }
        public void LoadNewScene()
        {
            Debug.Log("MediaSceneScriptBase.LoadNewScene() Start load new Scene.");
            // Order matters: usedMedia must be set before LoadMediaMesh reads its viewType, and
            // the mesh must exist before the subclass loads media into it.
            RefreshMediaInfo();
            LoadMediaMesh();
            OnSceneStart();
            LoadSceneMedia();
            LoadDynamicUI();
            LoadMenu();
            LoadMediaInteraction();
        }

        public void RefreshCurrentScene()
        {
            Debug.Log("MediaSceneScriptBase.RefreshCurrentScene() Start refresh current Scene.");
            RefreshMediaInfo();
            // Only the scene data and URLs are re-read; the mesh, UI, menu and interactions are
            // left as they are, and the base RefreshCurrentMedia does nothing.
            RefreshCurrentMedia();
        }

        protected virtual void RefreshMediaInfo()
        {
            if (!singleSceneDebug)
            {
                // Streaming scene data is used only when the streaming flag is set and that data
                // exists; otherwise the non-streaming record for the same id is used.
                if (isMediaStreaming && DataContainer.instance.sceneDataManager.SceneExist(DataContainer.instance.selectedSceneId, true))
                {
                    usedMedia = DataContainer.instance.sceneDataManager.GetSceneData(DataContainer.instance.selectedSceneId, true);
                }
                else
                {
                    usedMedia = DataContainer.instance.sceneDataManager.GetSceneData(DataContainer.instance.selectedSceneId, false);
                }
                // The raw-quality URL is taken first so the cache path below always refers to the
                // raw file.
                mediaFileUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(usedMedia.mediaSourceId, false, MediaSourceQualityType.type_raw);
                mediaFileLocalPath = CacheManager.GetCachedFilePath(mediaFileUrl, shouldFilePathWithPrefix);

                if (isMediaStreaming)
                {
                    // For streaming, the URL handed to playback uses the quality from the user's
                    // settings.
                    mediaFileUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(usedMedia.mediaSourceId, true, DataContainer.instance.userSettingData.streamingQuality);
                }

            }
            else { CreateTestEnvironment(); }

            if (objectInfo != null)
            {
                objectInfo.SetInfo(false, "scene id= " + usedMedia.id, "streaming= " + isMediaStreaming);
            }
        }

        /// <summary>
        /// A menu is shown only when scene data is loaded, the scene has menu data and the
        /// legacy-menu feature switch is on.
        /// </summary>
        protected bool MenuExist() { return usedMedia != null && usedMedia.HasMenu() && AppFeatureOption.FEATURE_SWITCH_LEGACYMENU; }

        public virtual bool CanDirectLoad(SceneDataModel newModel)
        {
            // Only the same scene id can be loaded directly; subclasses may widen this.
            if (usedMedia.id == newModel.id) { return true; }
            return false;
        }

        #region mediaMesh
        public virtual void CreateTestEnvironment()
        {
            DefaultMediaAssetContainer.Load();
            AppFeatureAsset.Load();
        }

        protected virtual void LoadMediaMesh()
        {
            // The prefab is chosen by the scene's view type and placed at the origin, then kept
            // closed until LoadSceneFinish opens it.
            meshController = GameObject.Instantiate<MediaMeshController>(mediaMeshAssetObject.GetPrefab(usedMedia.viewType), Vector3.zero, Quaternion.identity);
            meshController.SetMediaOpen(false);
            meshController.SetMediaMaterial(isStereo);
            // The open/close animation gets the mesh's blocker renderer so it can cover the media
            // while it loads or closes.
            sceneOpenCloseAnim.SetMediaBlocker(meshController.GetMediaBlockerRenderer());
        }

        protected virtual void RefreshCurrentMedia() { }
        #endregion

        #region menu
        protected void LoadMenu()
        {
            if (MenuExist())
            {
                // Incremented before StartLoadMenu so the completion callback's decrement balances
                // it, even if that callback runs right away.
                loadingCount++;
                if (menuManager == null) { menuManager = AppFeatureAsset.CreateObjectInstance<MenuMediaListManager>(AppConstant.FEATURE_KEY_MENU); }
                menuManager.StartLoadMenu(usedMedia.menuData, () => { loadingCount--; });
                if (AppFeatureOption.FEATURE_SWITCH_KEEP_CACHE_MENUGRAPHIC) { CacheManager.SetKeepMemoryCache(mediaFileUrl); }
            }
            else
            {
                // A scene without a menu destroys the menu left from a previous load.
                if (menuManager != null) { Destroy(menuManager.gameObject); menuManager = null; }
            }
        }
        #endregion
        #region dynamicUI
        protected void LoadDynamicUI()
        {
            // Created once and reused on later loads; only its elements are replaced.
            if (dynamicUIManager == null) { dynamicUIManager = AppFeatureAsset.CreateObjectInstance<DynamicSceneUIManager>(AppConstant.FEATURE_KEY_DYNAMICUI); }
            dynamicUIManager.SetUIElements(GetSceneUIElementCollection());
            dynamicUIManager.InitializeElements();
        }

        protected Dictionary<string, object> GetSceneUIElementCollection()
        {
            Dictionary<string, object> uiCollection = new Dictionary<string, object>();

            //Counting Scene Command
            foreach (SceneCommandModel command in usedMedia.commandWithUI)
            {
                // Keys are command type names, and Dictionary.Add throws on a repeated key, so
                // each command type may appear only once in commandWithUI.
                uiCollection.Add(command.type.ToString(), command);
            }
            //Add Debug Button
            if ( DataContainer.instance.isDebugMode ) 
            {
                var debugPair = DynamicSceneUIManager.GetDebugButtonModel();
                uiCollection.Add(debugPair.Key, debugPair.Value);
            }
            //Add Back to loader Button
            if (DataContainer.instance.enableMultiHub)
            {
                var backToLoaderPair = DynamicSceneUIManager.GetReturnToLibraryButtonModel();
                uiCollection.Add(backToLoaderPair.Key, backToLoaderPair.Value);
            }
            //Add Loading circle for Streaming video
            if (isMediaStreaming && usedMedia.mediaType == MediaSourceType.video) { uiCollection.Add("LoadingCircle", null); }
            return uiCollection;
        }
        #endregion
        #region Media Interactive
        protected void LoadMediaInteraction()
        {
            var miDatas = GetMediaInteractionModels();
            // No interactions means any manager from an earlier load is destroyed and nothing more
            // is built.
            if (miDatas == null || miDatas.Length <= 0)
            {
                if (mediaInteractiveManager != null) { Destroy(mediaInteractiveManager.gameObject); }
                return;
            }
            // A reused manager has its old elements cleared before the new data is set.
            if (mediaInteractiveManager == null) { mediaInteractiveManager = AppFeatureAsset.CreateObjectInstance<MIManager>(AppConstant.FEATURE_KEY_MEDIAINTERACTIVE); }
            else { mediaInteractiveManager.ClearMIElements(); }

            LoadMediaInteraction_InitManager();
            mediaInteractiveManager.SetMIData(miDatas);
            mediaInteractiveManager.CreateMIElements();
            // Elements are loaded only for non-streaming media, matching IsLoadFinished, which
            // waits on isAllMILoaded only in that case.
            if (!isMediaStreaming) { mediaInteractiveManager.LoadMIElements(); }
        }
        protected virtual void LoadMediaInteraction_InitManager() { }
        protected MediaInteractionDataModel[] GetMediaInteractionModels()
        {
            if (usedMedia == null) { return null; }
            // With watermarks on, a new list is built from the scene's interactions plus the
            // watermark models; otherwise the scene's array is returned unchanged.
            if (!DataContainer.instance.showWatermark) { return usedMedia.mediaInteractions; }
            List<MediaInteractionDataModel> allInteractiveModel = new List<MediaInteractionDataModel>(usedMedia.mediaInteractions);
            allInteractiveModel.AddRange(MIManager.GetWatermarkerModelList());
            return allInteractiveModel.ToArray();
        }
        #endregion
        #region LoadSystem
        protected virtual bool IsLoadFinished()
        {
            bool result = true;
            // Subclasses can override this to add their own conditions to the wait in
            // WaitForLoadFinish.
            if (!isMediaStreaming && mediaInteractiveManager != null) { result = result && mediaInteractiveManager.isAllMILoaded; }
            return result;
        }

        private IEnumerator WaitForLoadFinish()
        {
            // Two frames pass first so loads started during Start can register in loadingCount
            // before it is checked.
            yield return null;
            yield return null;
            yield return new WaitUntil(() => { return loadingCount <= 0; });
            // Checked only after loadingCount reaches zero, so the menu is loaded before
            // interaction loading is tested.
            yield return new WaitUntil(IsLoadFinished);
            //wait for any gameobject creation triggered by finish loading event acturally appear (change activity status , let unity do some work).
            yield return null;
            yield return null;
            yield return null;
            // Runs after three more frames, so objects activated by finished loads have time to
            // appear.
            LoadSceneFinish();
        }

        private void LoadSceneFinish()
        {
            // isOpen becomes true only here, once every load has finished.
            isOpen = true;
            meshController.SetMediaOpen(true);
            if (sceneOpenCloseAnim != null) { sceneOpenCloseAnim.Switch(true,false); }
            if (menuManager != null) { menuManager.SwitchMenuOpen(true); }
            if (dynamicUIManager != null) { dynamicUIManager.SwitchUIOpen(true); }
            UserRigManager.instance.ShowVisualObjects(true);
            LoadSceneFinish_Extra();
            // Interactions start last, after the subclass hook and after the UI and mesh are open.
            if (mediaInteractiveManager != null) { mediaInteractiveManager.StartShowMediaInteraction(); }
            Debug.Log("MediaSceneScriptBase.LoadSceneFinish() Load Scene finished. scene id=" + usedMedia.id);
        }
        protected virtual void LoadSceneFinish_Extra() { }
        #endregion
        #region SceneAction
        protected void OnSceneStart()
        {
            // The start command runs only if it exists and its type is not none.
            if (usedMedia.startSceneCommand != null && usedMedia.startSceneCommand.type != CommandType.none)

            {
                Debug.Log("MediaSceneScriptBase SceneStartAction triggered.");
                CommandExecuter.ExecuteCommand(usedMedia.startSceneCommand.type, usedMedia.startSceneCommand.parameters);
            }
        }
        protected void OnSceneEnd()
        {
            // An override command stored in DataContainer takes precedence over the scene's own
            // end command.
            PanoramaVideoDemo.Model.SceneCommandModel command = DataContainer.instance.endSceneCommandOverride != null ? DataContainer.instance.endSceneCommandOverride : usedMedia.endSceneCommand;
            if (command != null && command.type != CommandType.none)
            {
                Debug.Log("MediaSceneScriptBase SceneEndAction triggered.");
                CommandExecuter.ExecuteCommand(command.type, command.parameters);
            }
        }
        #endregion
        #region Message
        /// <summary>
        /// ErrorCallback points here; the error is logged, reported through the API service and
        /// queued as a user message.
        /// </summary>
        protected void SceneErrorReceived(int errorId, string userMsg, string techMsg, string stackTrace = null)
        {
            Debug.LogError("MediaSceneScriptBase.SceneErrorReceived(): " + techMsg);
            APICommunicationService.ReportError(errorId, userMsg, techMsg, stackTrace);
            DataContainer.instance.AddUserMessage(userMsg);
        }
        protected void DisplayIssueMessage(string msg)
        {
            // Does nothing when no error text is assigned; otherwise it shows the message and
            // unhides the text.
            if (errorText == null) { return; }
            errorText.enabled = true;
            errorText.text = msg;
        }
        #endregion
        #region endScene
        /// <summary>
        /// The UI and interactions are hidden at once, and the mesh is closed later by
        /// WaitForSceneClose.
        /// </summary>
        public virtual void CloseCurrentScene()
        {
            if (menuManager != null) { menuManager.SwitchMenuOpen(false); }
            if (dynamicUIManager != null) { dynamicUIManager.SwitchUIOpen(false); }
            if (sceneOpenCloseAnim != null) { sceneOpenCloseAnim.Switch(false); }
            if (mediaInteractiveManager != null) { mediaInteractiveManager.ClearMIElements(); }
            UserRigManager.instance.ShowVisualObjects(false);
            StartCoroutine(WaitForSceneClose());
        }
        IEnumerator WaitForSceneClose()
        {
            if(sceneOpenCloseAnim != null)
            {
                // Polled once per frame until the close animation stops.
                while(sceneOpenCloseAnim.isDoingAnim)
                {
                    yield return null;
                }
            }
            
            // The mesh closes only after the animation is done, so the blocker covers it during
            // the transition.
            meshController.SetMediaOpen(false);
            if (menuManager != null) { menuManager.UnloadMenu(); }
            // isOpen stays true until the close sequence has fully finished.
            isOpen = false;
        }
        #endregion
    }
}
