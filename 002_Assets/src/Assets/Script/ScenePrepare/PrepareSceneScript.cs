/*
 * Runs the startup preparation screen: it waits for a video compatibility test and then for hub
 * data. It decides whether the start scene, or with download-all every scene, must be downloaded
 * first, and may ask the user to download or stream. Download progress is shown through
 * PrepareStatusController before the screen switches to the start scene. Event handlers and
 * callbacks set shared flags (dataLoaded, cachingFirstScreen, dialogAnswered,
 * dialogAnswerStreaming, errorMark, blockStart), and the ProcessSplash coroutine polls them every
 * frame. Every error goes through OnPrepareErrorAction, which either falls back to offline mode
 * using a start scene that was downloaded before, or shows a dialog that quits the app.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.UI;
using GalvaRio;
using GalvaRio.ExComponent;

namespace PanoramaVideoDemo.ScenePrepare
{
public class PrepareSceneScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to OnPrepareErrorAction. Every error path in this class calls it, so it must be
    /// assigned before Start launches ProcessSplash.
    /// </summary>
    private ErrorCallbackDel ErrorCallback;

    /// <summary>
    /// Editor-only debug switch: Awake forces it off outside the editor, and LoadingFinish returns
    /// early while it is set, leaving the app on this screen.
    /// </summary>
    [SerializeField]
    private bool stayInSplashToTest = false;


    [Space(10f)]
    [SerializeField] private APIUpdater apiUpdater;
    [SerializeField] private CheckVideoCompatScript videoTestScript;

    [Space(10f)]
    [SerializeField] private Image loadingImage;

    [Space(10f)]
    [SerializeField] private PrepareStatusController prepareController;
    [SerializeField] private Button backToHubButton;
    [SerializeField] private Button reloadButton;

    [Space(10f)]
    [SerializeField] private DefaultSphereTextureSetter textureSetter;
    [SerializeField] private Texture2D multiHubSphereTexture;
    [SerializeField] private Texture2D splashTexture;

    [Space(10f)]
    [SerializeField] protected SimpleSwitchAnimationBase sceneOpenCloseAnim;
    [SerializeField] protected DownloadDialogScript downloadDialogPrefab;


    private ObjectInfo objectInfo;


    /// <summary>
    /// Copied from the user settings when data loads. When true, the download target is the record
    /// for id -1 instead of the start scene alone.
    /// </summary>
    private bool downloadAllMedia = false;
    private DownloadDialogScript downloadDialog;

    /// <summary>
    /// Gates CacheFirstScreen_Prepare. It is also set directly when no dialog is needed, so that
    /// coroutine never waits for an answer that will not come.
    /// </summary>
    private bool dialogAnswered;
    /// <summary>
    /// True means streaming was chosen. It selects the start scene data, is passed to
    /// NavigationManager, and is stored through SetStartIsStream.
    /// </summary>
    private bool dialogAnswerStreaming;

    private bool dataLoaded;

    /// <summary>
    /// True while the start media is being prepared; ProcessSplash waits until it is false again.
    /// </summary>
    private bool cachingFirstScreen;

    /// <summary>
    /// Set by every error. ProcessSplash stops or waits on it, and only the offline fallback clears
    /// it.
    /// </summary>
    private bool errorMark;

    /// <summary>
    /// Taken when ProcessSplash starts waiting for data; DelaySwitchScene uses it to keep this
    /// screen up for at least 3 seconds in total.
    /// </summary>
    private float startTime;

    private bool errorDialogShowed = false;
    /// <summary>
    /// Set when NavigationManager refuses the start scene, so the error handler does not fall back
    /// to offline mode in that case.
    /// </summary>
    private bool blockStart;

    /// <summary>
    /// Full size of the prepared media, filled by RetrieveFullFileSize and passed to the status
    /// controller for its size macros.
    /// </summary>
    private float totalFileSize;


    private void Awake()
    {
        prepareController.SetEnableProgressObject(false);
        prepareController.SetShowError(null);

        prepareController.SetEnableLoadingAnim(!DataContainer.instance.hubSetting.disableStartAnimation);

        dataLoaded = false;
        cachingFirstScreen = false;
        dialogAnswered = false;
        dialogAnswerStreaming = false;
        errorMark = false;
	    blockStart = false;

        loadingImage.enabled = false;

        // The two init textures swap order with the mode: multi-hub puts the multi-hub sphere
        // texture first, otherwise the splash texture comes first.
        if (DataContainer.instance.enableMultiHub)
        {
            backToHubButton.onClick.AddListener(NavigationManager.ReturnToHubSelector);
            textureSetter.SetInitTexture(new Texture2D[] { multiHubSphereTexture, splashTexture });
        }
        else
        {
            backToHubButton.gameObject.SetActive(false);
            textureSetter.SetInitTexture(new Texture2D[] { splashTexture, multiHubSphereTexture });
        }

        if(DataContainer.instance.isDebugMode)
        {
            reloadButton.onClick.AddListener(NavigationManager.RestartHub);
        }
        else
        {
            reloadButton.gameObject.SetActive(false);
        }

        if (!Application.isEditor)
        {
            stayInSplashToTest = false;
        }

        objectInfo = GetComponent<ObjectInfo>();

        ErrorCallback = OnPrepareErrorAction;
    }



    protected void Start()
    {
        // Subscribed in Start, after Awake has assigned ErrorCallback, so an early failure event
        // still reaches a handler.
        apiUpdater.onDataLoadErrorEvent += OnDataLoaded_Fail;
        DataContainer.instance.OnDataLoadedEvent += OnDataLoaded_Success;

        UserRigManager.instance.ShowVisualObjects(true);


        StartCoroutine(ProcessSplash());
    }


    // for black screen at start of the scene
    IEnumerator ProcessSplash()
    {
        // Main sequence, with each step polled once per frame: video test, compatibility error
        // check, half-second pause, data loaded, first-screen caching, start-scene check, pending
        // errors, then LoadingFinish. Every wait depends on a flag set elsewhere, so a flag that
        // never changes keeps the screen waiting. Enabling loadingImage here also releases
        // CacheFirstScreen_Prepare.
        loadingImage.enabled = true;

        // wait 1 frame to load sphere texture
        yield return null;

        UserRigManager.GetActiveCameraBehaviour().LookAtCenterForward();

        while (!videoTestScript.videoTestFinished)
        {
            yield return null;
        }

        // wait 1 frame
        yield return null;

        if (CheckVideoCompatScript.errorCode > 0)
        {
            // report error -> stop, unless the error handler switched to offline mode
            ErrorCallback(CheckVideoCompatScript.errorCode, LocalizeReader.GetString("Error_General"), "Test video compability failed.\r\n " + CheckVideoCompatScript.errorMsg, string.Empty);
            // errorMark is read straight after the synchronous callback, which has either cleared
            // it through the offline fallback or left it set.
            if (errorMark)
            {
                yield break;
            }
        }

        yield return new WaitForSeconds(0.5f);

        startTime = Time.unscaledTime;

        while (!dataLoaded)
        {
            yield return null;
        }

        // wait 1 frame
        yield return null;

        // The flag turns false on download success, on a streaming answer or through the offline
        // fallback. A download failure that cannot fall back leaves it true, so the sequence stops
        // here while the quit dialog is shown.
        while (cachingFirstScreen)
        {
            yield return null;
        }

        // wait 1 frame
        yield return null;

        // The lookup uses dialogAnswerStreaming, so the same choice drives both this check and the
        // later StartLoadScene call. blockStart is set before the callback so that error 411 never
        // takes the offline fallback.
        if (!NavigationManager.CanStartLoadScene(DataContainer.instance.sceneDataManager.GetStartSceneData(dialogAnswerStreaming).id, dialogAnswerStreaming))
        {
            blockStart = true;
            ErrorCallback(411, LocalizeReader.GetString("Error_General"), "Start Scene can't be started. NavigationManager.CanStartLoadScene() returns false.", string.Empty);
        }

        // wait 1 frame
        yield return null;

        // While blockStart is set, errorMark is never cleared, so a refused start scene holds the
        // sequence here for good.
        while(errorMark)
        {
            yield return null;
        }

        // wait 1 frame
        yield return null;

        LoadingFinish();
    }



    private void OnDestroy()
    {
		DataContainer.instance.OnDataLoadedEvent -= OnDataLoaded_Success;
    }


    /// <summary>
    /// OK starts downloading startMedia and tracking its progress. Cancel picks streaming and ends
    /// caching at once. Both answers set dialogAnswered, which releases CacheFirstScreen_Prepare.
    /// The size passed in may be -1, and CacheFirstScreen_Prepare replaces it through SetFileSize
    /// once the real size is known.
    /// </summary>
    private void ShowOptionDialog(float downloadFileSize, SceneDataModel startMedia)
    {
        downloadDialog = downloadDialogPrefab.CreateDialog(DataContainer.instance.enableStreaming, downloadFileSize,
            (result) => {
                dialogAnswered = true;

                if (result)
                {
                    Debug.Log("PrepareSceneScript.ShowOptionDialog() OK clicked");
                    dialogAnswerStreaming = false;
                    StartDownloadDetection(startMedia.id);
                }
                else
                {
                    Debug.Log("PrepareSceneScript.ShowOptionDialog() Cancel clicked");
                    dialogAnswerStreaming = true;
                    cachingFirstScreen = false;
                }
            },
            PersistantCanvas.GetStaticParent());

        PersistantCanvas.PushNewDialog(downloadDialog);
    }






    /// <summary>
    /// The start scene is looked up with streaming allowed unless the app is offline. If it is not
    /// playable, or with download-all not every scene is playable, caching starts. When it is
    /// playable, it is marked userDownloaded and saved, which is the mark the error handler later
    /// needs for the offline fallback.
    /// </summary>
    private void OnDataLoaded_Success()
    {
        prepareController.SetEnableLoadingAnim(!DataContainer.instance.hubSetting.disableStartAnimation);

        if (DataContainer.instance.isDebugMode)
        {
            // Removing before adding keeps a single listener when Awake has already added the same
            // one in debug mode.
            reloadButton.onClick.RemoveListener(NavigationManager.RestartHub);
            reloadButton.onClick.AddListener(NavigationManager.RestartHub);
        }
        else
        {
            reloadButton.gameObject.SetActive(false);
        }

        SceneDataModel startScene = DataContainer.instance.sceneDataManager.GetStartSceneData(!DataContainer.instance.offlineMode);

        SendAnalyticPrepareScreen();


        if (startScene != null)
        {
            if (objectInfo != null)
            {
                objectInfo.SetInfo(false, "startMedia= " + startScene.ToString());
            }

            // Set before the playability checks; cachingFirstScreen is set later in this same
            // call, before ProcessSplash can run again, so it is already in place when the
            // coroutine polls it.
            dataLoaded = true;

            bool scenePlayable = DataContainer.instance.sceneDataManager.IsScenePlayable(startScene, !DataContainer.instance.offlineMode);

            SceneDataModel preparedScene = startScene;

            downloadAllMedia = DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart;
            if (downloadAllMedia)
            {
                scenePlayable = DataContainer.instance.sceneDataManager.AreAllScenesPlayable();
                // With download-all on, the scene record returned for id -1 becomes the download
                // target, and its id is what gets downloaded and tracked.
                preparedScene = DataContainer.instance.sceneDataManager.GetSceneData(-1);
            }


            if (!scenePlayable)
            {
                cachingFirstScreen = true;


                // On a carrier data network the user is asked even when streaming is disabled.
                if (DataContainer.instance.enableStreaming || 
                    Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
                {
                    ShowOptionDialog(-1f, preparedScene);
                }
                else
                {
                    // Without a dialog the answer is forced to download, so
                    // CacheFirstScreen_Prepare proceeds without waiting.
                    dialogAnswered = true;
                    dialogAnswerStreaming = false;
                    StartDownloadDetection(preparedScene.id);
                }

                // Runs in both branches: it fetches the file size while the dialog is open and
                // starts the download once there is an answer.
                StartCoroutine(CacheFirstScreen_Prepare(preparedScene));
            }
            else
            {
	            if (!startScene.userDownloaded)
	            {
	            	// mark this scene as user downloaded
		            startScene.userDownloaded = true;
		            startScene.SaveData();
	            }


	            cachingFirstScreen = false;
            }
        }
        else
        {
            // report error -> stop
            string errorTechMsg = "SplashScript.OnDataLoaded_Success(): startMedia doesn't exist.";
            Debug.LogError(errorTechMsg);
            ErrorCallback(410, LocalizeReader.GetString("Error_General"), errorTechMsg, string.Empty);
        }
    }


    /// <summary>
    /// Builds the analytics name "Loading_" plus the XR system, refined per system. GoogleVR uses
    /// the head device name alone, OpenVR appends "_" and the head device, and NoneVR appends "_"
    /// and the short OS name. For example, OpenVR with head device X gives "Loading_OpenVR_X".
    /// </summary>
    private void SendAnalyticPrepareScreen()
    {
        string xrDevice = VRSystemService.xrSystem.ToString();

        if (VRSystemService.xrSystem == XRSystemType.GoogleVR)
        {
            xrDevice = VRSystemService.xrHeadDevice.ToString();
        }
        else if (VRSystemService.xrSystem == XRSystemType.OpenVR)
        {
            xrDevice = xrDevice + "_" + VRSystemService.xrHeadDevice;
        }
        else if (VRSystemService.xrSystem == XRSystemType.NoneVR)
        {
            xrDevice = xrDevice + "_" + PlatformSpec.GetShortOSName();
        }

        AppAnalytic.LogScene("Loading_" + xrDevice);
    }



    private void OnDataLoaded_Fail(int errorId, string errorUserMsg, string errorTechMsg, string stackTrace)
    {
        ErrorCallback(errorId, errorUserMsg, errorTechMsg, stackTrace);
    }


    /// <summary>
    /// errorMark is set before the early return, so later errors still hold ProcessSplash. The UI
    /// changes, the fallback and the report run only for the first error, because errorDialogShowed
    /// is set at the end of that first call.
    /// </summary>
    private void OnPrepareErrorAction(int errorId, string errorUserMsg, string errorTechMsg, string stackTrace)
    {
        Debug.LogError("PrepareSceneScript.OnPrepareErrorAction(): error occured. errorTechMsg=" + errorTechMsg);
        errorMark = true;

        if(errorDialogShowed)
        {
            return;
        }


        // show error area
        if (prepareController != null && prepareController.gameObject != null)
        {
            prepareController.SetEnableProgressObject(false);
            prepareController.SetRollingText(null);
        }


        // switch to OfflineMode
        SceneDataModel startMedia = DataContainer.instance.sceneDataManager.GetStartSceneData(false);

        // The fallback requires a start scene from non-streaming data that was marked
        // userDownloaded earlier, and no refusal from the start-scene check. Setting the flags
        // below lets every wait in ProcessSplash pass, and the scene starts from downloaded data.
        if (startMedia != null && startMedia.userDownloaded && !blockStart)
        {
            DataContainer.instance.SwitchToOfflineMode();

            dataLoaded = true;
            cachingFirstScreen = false;
            dialogAnswerStreaming = false;
            // unflag error
            errorMark = false;
        }
        else
        {
            Debug.LogWarning("PrepareSceneScript.OnPrepareErrorAction() first scene not prepared, app can't be started!");

            // The dialog shows the user message, and its only action quits the application.
            PersistantCanvas.ShowSimpleDialog(errorUserMsg, false, (result) => {
                    Application.Quit();
                }, LocalizeReader.GetString("Close_App"), null);
        }

        // The error is reported whether or not the offline fallback succeeded.
        ReportError(errorId, errorUserMsg, errorTechMsg, stackTrace, 0);

        if(!errorDialogShowed)
        {
            errorDialogShowed = true;
        }
    }


    private void ReportError(int errorId, string errorUserMsg, string errorTechMsg, string stackTrace, int count = 0)
    {
        // The callback passed last re-sends the same report with count + 1 while the app is not
        // offline. Counts 0 to 5 send and count 6 stops, so there are at most 6 sends per error.
        if (count > 5)
        {
            return;
        }

        APICommunicationService.ReportError(errorId, errorUserMsg, errorTechMsg, stackTrace, null, () => {
            if(DataContainer.instance.offlineMode == false)
            {
                ReportError(errorId, errorUserMsg, errorTechMsg, stackTrace, count + 1);
            }
        });
    }



    /// <summary>
    /// Prepares startMedia. It waits for the loading image, requests the full file size, waits for
    /// the dialog answer and starts the download unless streaming was chosen. It then waits for the
    /// size result and either reports an error or hands the total size to the controller.
    /// </summary>
    IEnumerator CacheFirstScreen_Prepare(SceneDataModel startMedia)
    {
        bool stepError = false;
        int errorCode = 404;
        string errorTechMessage = string.Empty;
        string errorUserMessage = string.Empty;
        float downloadFileSize = 0f;

        // wait until loading animation starts (first frame we could get value changed in the Editor).
        while (!loadingImage.enabled)
        {
            yield return null;
        }




        // check sceneNetworkState
        bool isRetrievingFullSize = true;
        // The callbacks write local variables captured by the lambdas. The size is polled further
        // down instead of here, so a slow size request does not hold up the download.
        DataContainer.instance.sceneDataManager.RetrieveFullFileSize(this, startMedia.id, () => {
            isRetrievingFullSize = false;
            totalFileSize = startMedia.fullSize;
            downloadFileSize = startMedia.notDownloadedSize;
                if(downloadDialog != null)
            {
                    downloadDialog.SetFileSize(downloadFileSize);
                }
        }, (int eCode, string eUserMsg, string eTechMsg, string eStackTrace) => {
            isRetrievingFullSize = false;
            stepError = true;
            errorCode = eCode;
            errorTechMessage = eTechMsg;
            errorUserMessage = eUserMsg;
        });





        // wait untill user answer the dialog
        if (!dialogAnswered)
        {
            yield return new WaitUntil(() => dialogAnswered);
        }


        // Streaming needs no download, so caching ends as soon as that answer is in.
        if (dialogAnswerStreaming)
        {
        	cachingFirstScreen = false;
        }
        else
        {
        	// begin caching startMedia
            Debug.Log("PrepareSceneScript.CacheFirstScreen_Prepare() start cache startMedia");
            // Success clears cachingFirstScreen through DownloadScene_Success; a failure goes to
            // the error handler through DownloadScene_Failed.
            DataContainer.instance.sceneDataManager.DownloadScene(startMedia.id, DownloadScene_Success, DownloadScene_Failed);
        }


        // waiting for sceneNetworkState.
        while (isRetrievingFullSize)
        {
            yield return null;
        }


        // A size error is reported even when the download has already started.
        if (stepError)
        {
            // report error -> stop
            string techMsg = "PrepareSceneScript.CacheFirstScreen_Prepare error=" + errorTechMessage;
            Debug.LogError(techMsg);
            ErrorCallback(errorCode, errorUserMessage, errorTechMessage, string.Empty);
        }
        else
        {
            // update file size at Detection
            prepareController.SetTotalSize(totalFileSize);

            Debug.Log("PrepareSceneScript.CacheFirstScreen_Prepare successfully totalFileSize=" + totalFileSize);
        }
    }

    private void StartDownloadDetection(int sceneId)
    {
        // Sleep prevention is keyed by this class name and released in both DownloadScene_Success
        // and DownloadScene_Failed.
        AppManager.SetPreventSleep(true, typeof(PrepareSceneScript).Name);

        Debug.Log("PrepareSceneScript.StartDownloadDetection() start download detection, id=" + sceneId);
        prepareController.SetRollingText(DataContainer.instance.loadingRollingText.ToArray());
        StartCoroutine(DownloadScene_Detection(sceneId));
    }


    private void DownloadScene_Success()
    {
        cachingFirstScreen = false;
        AppManager.SetPreventSleep(false, typeof(PrepareSceneScript).Name);
    }

    private void DownloadScene_Failed(int errorCode, string userMsg, string techMsg, string stackTrace = null)
    {
        Debug.LogError("PrepareSceneScript.DownloadScene_Failed cache error=" + techMsg);

        // Unity's overloaded == treats a destroyed component as null, so a failure that arrives
        // after this object is gone skips the UI and error handling.
        if (this == null)
        {
            return;
        }

        AppManager.SetPreventSleep(false, typeof(PrepareSceneScript).Name);
        ErrorCallback(errorCode, userMsg, techMsg, stackTrace);
    }


    /// <summary>
    /// The bar is shown at 0 until the manager reports the scene as downloading, then updated every
    /// frame with its progress until the download stops.
    /// </summary>
    IEnumerator DownloadScene_Detection(int sceneId)
    {
        prepareController.SetEnableProgressObject(true);
        SetProgress(0);

        yield return new WaitUntil(() => DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneId));

        while (DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneId))
        {
            SetProgress(DataContainer.instance.sceneDataManager.DownloadScene_GetProgress(sceneId));
            yield return null;
        }
    }


    private void SetProgress(int progress)
    {
        prepareController.SetProgressPercent(progress);
    }



    // ---------------------------- Misc ----------------------------------------





    /// <summary>
    /// send event to other script, that splash is finished.
    /// </summary>
    protected void LoadingFinish()
    {
        if (stayInSplashToTest)
        {
            Debug.LogWarning("PrepareSceneScript.LoadingFinish(): Stay on loading screen to debug something.");
            return;
        }

        StartCoroutine(DelaySwitchScene());
    }


    /// <summary>
    /// Stores the streaming choice, waits a frame, then pads the wait so the screen stays up at
    /// least 3 seconds after startTime. For example, with 1.2 s elapsed it waits 1.8 s, and with 4
    /// s elapsed it waits 0 s. After that it plays the close animation, hides the rig visuals,
    /// waits for the animation to end, turns on the VR view if settings ask for it, and loads the
    /// start scene.
    /// </summary>
    IEnumerator DelaySwitchScene()
    {
        DataContainer.instance.SetStartIsStream(dialogAnswerStreaming);

        // wait frame to get correcct value of startIsStream in NavigationManager
        yield return null;

        // wait 3 sec
        float currentTime = Time.unscaledTime;
        float needWait = 3f - (currentTime - startTime);
        if(needWait > 0)
        {
            yield return new WaitForSeconds(needWait);
        }


        sceneOpenCloseAnim.Switch(false);
        UserRigManager.instance.ShowVisualObjects(false);


        // wait 1 frame
        yield return null;

        yield return new WaitUntil(() => !sceneOpenCloseAnim.isDoingAnim);

        // the hub's default: open the first scene in the VR view
        if (DataContainer.instance.userSettingData.vrModeEnableAtStart && !VRSystemService.stereoViewEnabled)
        {
            VRSystemService.SwitchVRView();
        }

        // start new scene
        NavigationManager.StartLoadScene(DataContainer.instance.sceneDataManager.GetStartSceneData(dialogAnswerStreaming).id, dialogAnswerStreaming);
    }
}
}
