/*
 * Drives one menu entry for a scene by showing its title, its cover image and one button group
 * chosen by its status. SetView loads the entry's data and resets the status to NotPrepared.
 * InitializeStatus then asks the scene data manager whether the scene is playable, downloaded or
 * outdated and, when online, fetches its size before settling the status. A coroutine started on
 * GetContext() polls each download and switches the status when it stops. isReadyToShow turns true
 * once the cover request ends, and play or stream clicks go to the callback given to SetView.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Service;
using GalvaRio;
using GalvaRio.ExComponent;
using GalvaRio.CustomInput;
using GalvaRio.Network;
using UnityEngine;
using UnityEngine.UI;




namespace PanoramaVideoDemo.Menu
{
    public class MenuMediaItem : MonoBehaviour
    {
        #region Inspector References
        [SerializeField]
        protected Text titleText;
        [SerializeField]
        protected Text descriptionText;
        [SerializeField]
        protected RawImage backgroundImage;
        [SerializeField]
        protected StreamerUIRawImage backgroundImageStreamer;

        [SerializeField]
        protected GameObject deleteGroup;
        [SerializeField]
        protected Button deleteButton;


        [Header("Groups")]

        [SerializeField]
        protected GameObject fileSizeGroup;
        [SerializeField]
        protected GameObject playReadyGroup;
        [SerializeField]
        protected GameObject downloadReadyGroup;
        [SerializeField]
        protected GameObject downloadingGroup;
        [SerializeField]
        protected GameObject loadingGroup;

        [Header("DownloadReadyGroup")]

        [SerializeField]
        protected GameObject downloadButtonGO;
        [SerializeField]
        protected Button downloadButton;
        [SerializeField]
        protected RayInputReaction downloadButtonRayInputReaction;
        [SerializeField]
        protected Text downloadButtonText;
        [SerializeField]
        protected GameObject streamingButtonGO;
        [SerializeField]
        protected Button streamingButton;
        [SerializeField]
        protected Text totalDataSizeText;


        [Header("downloadingGroup")]

        [SerializeField]
        protected RectTransform progressBarPercent;
        [SerializeField]
        protected Text percentText;
        [SerializeField]
        protected Button cancalLoadButton;
        [SerializeField]
        protected Text downloadedDataSizeText;

        [Header("ReadyToPlay Group")]
        [SerializeField]
        protected Button playButton;
        [SerializeField]
        protected RayInputReaction playButtonRayInputReaction;
        #endregion

        #region private members
        /// <summary>
        /// Media source id of the cover, turned into a URL in StartLoadItem.
        /// </summary>
        int coverImgSourceId;
        ObjectInfo info;
        /// <summary>
        /// Receives the scene id and a flag that is true only for the streaming button.
        /// </summary>
        Action<int, bool> playAction;
        /// <summary>
        /// Size in MB, used to scale the downloaded amount in SetProgress; it is -1 after a failed
        /// size lookup.
        /// </summary>
        float totalFileSize = 0f;
        /// <summary>
        /// True when Awake or SetView has set up data that StartLoadItem has not yet used. It is
        /// cleared once the cover request starts, so re-enabling the object alone does not reload
        /// the image.
        /// </summary>
        bool resetView;

        /// <summary>
        /// Error ids whose user message is also shown in the app; here only 1. Other errors are
        /// only logged and reported.
        /// </summary>
        static readonly HashSet<int> showErrorCol = new HashSet<int>(){
			1,
		};

        /// <summary>
        /// Kept so CancelDownloadMediaClicked can stop the polling. It has to be stopped on the
        /// same GetContext() object that started it.
        /// </summary>
        Coroutine downloadDetectCoroutine;

        ErrorCallbackDel ErrorCallback;
        #endregion

        #region define statuses
        public enum MenuMediaItemStatus
        {
            NotPrepared = 0, //下載前，或部分顯示前檢查中
            NotDownloaded, //下載前
            Downloading, //正在下載
            Downloaded, //已下載完成可播放
            NeedUpdate // need update
        }

        #endregion

        public SceneDataModel sceneObj { get; private set; }
        public bool isReadyToShow { get; private set; }
        public MenuMediaItemStatus currentStatus { get; private set; }

        /// <summary>
        /// Listeners are added only here, and SetView adds none, so a reused item keeps one set of
        /// handlers.
        /// </summary>
        void Awake()
        {
            info = GetComponent<ObjectInfo>();

            playButton.onClick.AddListener(OnPlayButtonClicked);
            downloadButton.onClick.AddListener(OnDownloadButtonClicked);
            streamingButton.onClick.AddListener(() =>
            {
                CallPlay(true);
            });
            cancalLoadButton.onClick.AddListener(CancelDownloadMediaClicked);
            deleteButton.onClick.AddListener(DeleteMediaClicked);

            // SwitchStatus sets deleteGroup again on every status change, so this covers only the
            // state before the first switch.
            if (!DataContainer.instance.hubSetting.showDelete)
            {
                deleteGroup.SetActive(false);
            }

            this.ErrorCallback = OutputError;
            this.resetView = true;
        }

        void OnEnable()
        {
            StartCoroutine(this.StartLoadItem());
        }

        /// <summary>
        /// Unity stops a MonoBehaviour's coroutines when its object is deactivated. MIManager is
        /// preferred here so that size lookups and download polling keep running while this item is
        /// inactive.
        /// </summary>
        MonoBehaviour GetContext()
        {
            if (MIManager.instance != null)
            {
                return MIManager.instance;
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Must run before InitializeStatus, which reads sceneObj. When the object is inactive, the
        /// cover load waits for OnEnable.
        /// </summary>
        public void SetView(MenuElementItemDataModel menuItemDataModel, SceneDataModel sceneDataModel, Action<int, bool> _playAction)
        {
            gameObject.name = menuItemDataModel.title;
            sceneObj = sceneDataModel;
            titleText.text = menuItemDataModel.title;
            descriptionText.text = menuItemDataModel.subtitle;
            coverImgSourceId = menuItemDataModel.coverImageMediaId;
            playAction = _playAction;
            isReadyToShow = false;
            totalFileSize = 0f;

            // If the object was deactivated during DisableActionButtonForShortTime, that coroutine
            // stopped before re-enabling the button; this line restores it.
            playButton.enabled = true;
            resetView = true;

            // Clears the previous scene's cover so a reused item does not show it while the new
            // one loads.
            backgroundImageStreamer.ClearContent();
            SwitchStatus(MenuMediaItemStatus.NotPrepared);

            if (streamingButtonGO != null)
            {
                streamingButtonGO.SetActive(DataContainer.instance.enableStreaming);
            }
            if (downloadButtonGO != null)
            {
                downloadButtonGO.SetActive(true);
            }

            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(this.StartLoadItem());
            }
        }

        /// <summary>
        /// Waits one frame, then until info is set, before writing debug text and requesting the
        /// cover image.
        /// </summary>
        IEnumerator StartLoadItem()
        {
            if (!resetView)
            {
                yield break;
            }
            else
            {
                yield return null;

                while (info == null)
                {
                    yield return null;
                }

				//Start debug code
				info.SetInfo(true, sceneObj.ToString());
				info.SetInfo(false, "linkedScenes= " + sceneObj.linkedScenes.EnumerableToString(false));
				info.SetInfo(false, "requiredResources = " + DataContainer.instance.sceneDataManager.GetMediaSourceIds(sceneObj, false).EnumerableToString(false));
                //END debug code

                backgroundImageStreamer.StartRetrieveImage(DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(coverImgSourceId, false), SetReadyToShow, (string msg) =>
                {
                    // A failed cover request also counts as ready, so MenuMediaListManager's wait
                    // on isReadyToShow does not stall on one missing image.
                    SetReadyToShow();
                });
                resetView = false;
            }
        }

        void SetReadyToShow()
        {
            isReadyToShow = true;
        }

        /// <summary>
        /// Takes a percentage from 0 to 100. For 40 with totalFileSize 250, the text reads "40%",
        /// the bar's right anchor moves to 0.4 and GetMBIntFromFloat receives 100. " / " follows
        /// because totalDataSizeText shows the total separately.
        /// </summary>
        void SetProgress(int progress)
        {
            percentText.text = progress + "%";
            float normalizedVal = ((float)progress) / 100;
            progressBarPercent.anchorMax = new Vector2(normalizedVal, 1.0f);
            downloadedDataSizeText.text = AppUtility.GetMBIntFromFloat(normalizedVal * totalFileSize) + " / ";
        }

        /// <summary>
        /// currentStatus changes only here. Each case sets every group, so any status can follow
        /// any other without leaving a stale group visible.
        /// </summary>
        void SwitchStatus(MenuMediaItemStatus status)
        {
            currentStatus = status;

            switch (status)
            {
                case MenuMediaItemStatus.NotPrepared:
                    fileSizeGroup.SetActive(false);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(true);
                    downloadedDataSizeText.enabled = false;

                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }
                    break;
                case MenuMediaItemStatus.NotDownloaded:
                    fileSizeGroup.SetActive(true);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(true);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;

                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }
                    downloadButtonText.text = LocalizeReader.GetString("Menu_Download");
                    break;
                // loadingGroup stays on next to the progress bar, and the downloaded-size text is
                // shown only in this status.
                case MenuMediaItemStatus.Downloading:
                    fileSizeGroup.SetActive(true);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(true);
                    loadingGroup.SetActive(true);
                    downloadedDataSizeText.enabled = true;

                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(false);
                    }
                    break;
                // Delete is offered only for Downloaded and NeedUpdate, and only when the hub
                // setting allows it.
                case MenuMediaItemStatus.Downloaded:
                    fileSizeGroup.SetActive(false);
                    playReadyGroup.SetActive(true);
                    downloadReadyGroup.SetActive(false);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;

                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(DataContainer.instance.hubSetting.showDelete);
                    }
                    break;
                // Reuses the download button with update text, so pressing it calls
                // DownloadScene_Start just as a first download does.
                case MenuMediaItemStatus.NeedUpdate:
                    fileSizeGroup.SetActive(true);
                    playReadyGroup.SetActive(false);
                    downloadReadyGroup.SetActive(true);
                    downloadingGroup.SetActive(false);
                    loadingGroup.SetActive(false);
                    downloadedDataSizeText.enabled = false;

                    if (deleteGroup != null)
                    {
                        deleteGroup.SetActive(DataContainer.instance.hubSetting.showDelete);
                    }
                    downloadButtonText.text = LocalizeReader.GetString("Menu_Update");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Reads sceneObj.id, so SetView must have run first. Every error is logged and reported
        /// through APICommunicationService, but only ids in showErrorCol reach the user.
        /// </summary>
        void OutputError(int errorId, string userMsg, string techMsg = null, string stackTrace = null)
        {
            string techMessage = "MenuMediaItem media id=" + sceneObj.id +
                               "\r\nMsg=" + techMsg;

            Debug.LogError(techMessage);

            APICommunicationService.ReportError(errorId, userMsg, techMessage, stackTrace, null, null);
            
            if (showErrorCol.Contains(errorId))
            {
                DataContainer.instance.AddUserMessage(userMsg);
            }
        }

        /// <summary>
        /// If the scene is playable and marked downloaded, it becomes Downloaded, unless it has an
        /// update while online; then the size is fetched and RefreshDownloadStatus decides. If it
        /// is not both and the app is online, the size is fetched and resolved the same way. If it
        /// is not both and the app is offline, nothing runs and the item stays NotPrepared.
        /// </summary>
        public void InitializeStatus()
        {

            if (IsScenePlayable() && sceneObj.userDownloaded)
            {
                if (HasSceneUpdate() && !DataContainer.instance.offlineMode)
                {
                    DataContainer.instance.sceneDataManager.RetrieveFullFileSize(GetContext(), sceneObj.id, RetrieveFullSize_Success, RetrieveFullSize_Failed);
                }
                else
                {
                    SwitchStatus(MenuMediaItemStatus.Downloaded);
                }
            }
            else if(!DataContainer.instance.offlineMode)
            {
                DataContainer.instance.sceneDataManager.RetrieveFullFileSize(GetContext(), sceneObj.id, RetrieveFullSize_Success, RetrieveFullSize_Failed);
            }
        }

        void RetrieveFullSize_Success()
        {
            this.SetFullFileSize(sceneObj.fullSize);
            RefreshDownloadStatus();
        }

        /// <summary>
        /// -1 marks the size as unknown, and SetFullFileSize then keeps the old size text. A
        /// playable scene still becomes Downloaded, so a failed lookup does not hide Play;
        /// otherwise the status is left as it was.
        /// </summary>
        void RetrieveFullSize_Failed(int errorCode, string userStr, string techStr, string stackTrace = null)
        {
            this.SetFullFileSize(-1f);
            ErrorCallback(errorCode, userStr, techStr, stackTrace);

            //download failed. do not disable playability
            if (IsScenePlayable())
            {
                SwitchStatus(MenuMediaItemStatus.Downloaded);
            }
        }

        /// <summary>
        /// Never sets Downloaded; callers that know the scene is playable do that themselves. A
        /// download already running for this scene is picked up again through DownloadScene_Start
        /// instead of showing a fresh download button.
        /// </summary>
        void RefreshDownloadStatus()
        {
            if (DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneObj.id))
            {
                Debug.Log("MenuMediaItem.RefreshDownloadStatus() DownloadingMark detected, continue download id=" + sceneObj.id);
                DownloadScene_Start();
            }
            else if (HasSceneUpdate())
            {
                SwitchStatus(MenuMediaItemStatus.NeedUpdate);
            }
            else
            {
                SwitchStatus(MenuMediaItemStatus.NotDownloaded);
            }
        }

        /// <summary>
        /// Also called by AutoDownloadSequence and by RefreshDownloadStatus. Each call starts a new
        /// polling coroutine and overwrites the stored handle.
        /// </summary>
        public void DownloadScene_Start()
        {            
            DataContainer.instance.sceneDataManager.DownloadScene(sceneObj.id, DownloadScene_Success, DownloadScene_Failed);
            downloadDetectCoroutine = GetContext().StartCoroutine(DownloadScene_Detection());

            downloadedDataSizeText.text = "0" + " / ";
            SwitchStatus(MenuMediaItemStatus.Downloading);
        }

        void DownloadScene_Success()
        {
            //do nothing, status show through added detect wait routine
        }

        /// <summary>
        /// Only reports the error. The polling coroutine notices that the download has stopped and
        /// picks the next status.
        /// </summary>
        void DownloadScene_Failed(int errorCode, string userMsg, string techMsg, string stackTrace)
        {
            ErrorCallback(errorCode, userMsg, techMsg, stackTrace);
        }

        /// <summary>
        /// Yields two frames before the first check, then updates progress every frame while the
        /// download runs. When it stops, a playable scene becomes Downloaded; otherwise
        /// RefreshDownloadStatus chooses NeedUpdate or NotDownloaded, as after a failure.
        /// </summary>
        IEnumerator DownloadScene_Detection()
        {
            SetProgress(0);
            yield return null;
            yield return null;

            while (DataContainer.instance.sceneDataManager.IsSceneDownloading(sceneObj.id))
            {
                SetProgress(DataContainer.instance.sceneDataManager.DownloadScene_GetProgress(sceneObj.id));
                yield return null;
            }
            yield return null;

            if (IsScenePlayable())
            {
                SwitchStatus(MenuMediaItemStatus.Downloaded);
            }
            else
            {
                RefreshDownloadStatus();
            }
        }

        void CancelDownloadMediaClicked()
        {
            // Polling stops before the cancel so the coroutine cannot switch the status after
            // RefreshDownloadStatus has set it.
            GetContext().StopCoroutine(downloadDetectCoroutine);
            DataContainer.instance.sceneDataManager.CancelDownloadScene(sceneObj.id);
            RefreshDownloadStatus();
        }

        /// <summary>
        /// Stores any value, but only a positive size updates the text; 0 or -1 leaves the previous
        /// text in place.
        /// </summary>
        void SetFullFileSize(float sizeMB)
        {
            this.totalFileSize = sizeMB;
            if (sizeMB > 0)
            {
                totalDataSizeText.text = AppUtility.GetMBIntFromFloat(sizeMB) + " MB";
            }
        }

        /// <summary>
        /// Offline, the item goes back to the pool, which matches MenuUtility.IsMenuItemAvailable
        /// hiding undownloaded scenes when offline. Online, the item resets and runs
        /// InitializeStatus again, which offers the download.
        /// </summary>
        void DeleteMediaClicked()
        {
            Debug.Log("MenuMediaItem.DeleteMediaClicked(): Delete media, id=" + sceneObj.id);
            DataContainer.instance.sceneDataManager.DeleteScene(sceneObj.id, false);

            if (DataContainer.instance.offlineMode)
            {
                ObjectPoolSystem.AddToPooling(AppConstant.OBJECT_KEY_MENU_ITEM, this.gameObject);
            }
            else
            {
                SwitchStatus(MenuMediaItemStatus.NotPrepared);
                InitializeStatus();
            }

        }

        public bool IsScenePlayable()
        {
            return DataContainer.instance.sceneDataManager.IsScenePlayable(sceneObj, false);
        }


        bool HasSceneUpdate()
        {
            return DataContainer.instance.sceneDataManager.HasSceneUpdate(sceneObj.id);
        }

        void OnDownloadButtonClicked()
        {
            DownloadScene_Start();
        }

        void OnPlayButtonClicked()
        {
            StartCoroutine(DisableActionButtonForShortTime());
            CallPlay(false);
        }

        /// <summary>
        /// Blocks the play button for 30 frames, half a second at 60 fps, so rapid clicks do not
        /// start playback twice.
        /// </summary>
        IEnumerator DisableActionButtonForShortTime()
        {
            playButton.enabled = false;
            for(int i=0; i<30; i++)
            {
                yield return null;
            }
            playButton.enabled = true;
        }

        void CallPlay(bool streaming)
        {
            if (playAction != null)
            {
                playAction(sceneObj.id, streaming);
            }
        }

    }
}
