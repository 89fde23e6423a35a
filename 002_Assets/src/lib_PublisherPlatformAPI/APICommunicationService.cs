/*
 * Builds API endpoints from the settings held in DataContainer and wraps the HTTP calls that
 * register a device, report errors and fetch the root content document. Each call is expressed as
 * a new BaseJsonCommunication with a success callback and a failure callback. RetrieveAPIV3Root
 * checks the response's success flag, deserializes the full model and converts it through
 * ConvertApiV3Root and its helpers into scenes and media sources. It then runs
 * ConvertApiV3Root_PostProcess to link scenes and complete resource sets. The URL getters log an
 * error and return an empty string when the settings they need are not loaded yet, so settings
 * must be loaded first.
 */
using System;
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.Network;
using Newtonsoft.Json;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.ApiV3;
using PanoramaVideoDemo.Model.UserData;
using UnityEngine;

namespace PanoramaVideoDemo.Service
{
    public static class APICommunicationService
    {
        /// <summary>
        /// The mock-API switch overrides all settings. Otherwise the multi-hub flag chooses which
        /// root sub-path is appended to the configured API base URL.
        /// </summary>
        public static string GetUrl_APIV3RootUrl()
        {
            if (AppFeatureOption.DEBUG_SWITCH_TEST_MOCKUPAPI)
                return @"http://localhost/apitest.json";

            if (DataContainer.instance.appSetting == null)
            {
                Debug.LogError(@"APICommunicationService.GetUrl_APIV3RootUrl() AppSetting is not set yet.");
                return string.Empty;
            }
            else if (DataContainer.instance.appSetting.enableMultiHub)
                return DataContainer.instance.appSetting.apiUrl + AppConstant.URL_SUB_ROOTV3_DEBUG;
            else
                return DataContainer.instance.appSetting.apiUrl + AppConstant.URL_SUB_ROOTV3_RELEASE;
        }

        /// <summary>
        /// Reads the base URL from appSettingSelf, whereas the other getters read appSetting.
        /// </summary>
        private static string GetUrl_DeviceRegistry()
        {
            if (DataContainer.instance.appSettingSelf == null)
            {
                Debug.LogError(@"APICommunicationService.GetUrl_DeviceRegistry() appSettingSelf is not set yet.");
                return string.Empty;
            }
            else
                return DataContainer.instance.appSettingSelf.apiUrl + AppConstant.URL_SUB_DEVICE_REGISTRY;
        }

        private static string GetUrl_ErrorReport()
        {
            if (DataContainer.instance.appSetting == null)
            {
                Debug.LogError(@"APICommunicationService.GetUrl_ErrorReport() AppSetting is not set yet.");
                return string.Empty;
            }
            else
                return DataContainer.instance.appSetting.apiUrl + AppConstant.URL_SUB_BUGREPORT;
        }

        /// <summary>
        /// Both parsers trim the text and deserialize it into the same registry hub setting type. A
        /// null text throws, and a JSON null gives a null object, which makes the following Create
        /// call throw.
        /// </summary>
        public static AppSettingModel GetAppSettingFromText(string text)
        {
            RegistryHubSetting rhs = JsonConvert.DeserializeObject<RegistryHubSetting>(text.Trim());
            return rhs.CreateAppSetting();
        }
        public static HubSettingModel GetHubSettingFromText(string text)
        {
            RegistryHubSetting rhs = JsonConvert.DeserializeObject<RegistryHubSetting>(text.Trim());
            return rhs.CreateHubSetting();
        }

        #region API

        /// <summary>
        /// Posts the serialized registration request. On success, each hub entry is converted in
        /// order into a HubInfoModel, and a missing hub array becomes an empty list, so the
        /// callback gets a list rather than null. Transport failures pass straight to failCallback.
        /// </summary>
        public static void RegisterDevice(string regCode, Action<string, HubLibraryData> successCallback, Action<string> failCallback)
        {
            RegistryRequestModel rrm = RegistryRequestModel.CreateRequestModel(regCode);

            new BaseJsonCommunication<RegistryResponseModel>(
                       GetUrl_DeviceRegistry(),
                       "POST",
                       JsonConvert.SerializeObject(rrm),
                       (respModel) =>
                       {
                           HubLibraryData hld = new HubLibraryData();
                           hld.descriptionText1 = respModel.multiHubText1;
                           hld.descriptionText2 = respModel.multiHubText2;

                           if (respModel.hubs != null)
                           {
                               HubInfoModel[] hubArray = new HubInfoModel[respModel.hubs.Length];
                               for (int i = 0; i < hubArray.Length; i++)
                               {
                                   hubArray[i] = respModel.hubs[i].CreateHubInfoModel();
                               }
                               hld.hubList = new List<HubInfoModel>(hubArray);
                           }
                           else
                               hld.hubList = new List<HubInfoModel>();

                           if (successCallback != null)
                               successCallback(respModel.deviceCode, hld);
                       },
                       failCallback);
        }

        public static void ReportError(
            int errorCode
            , string userMsg
            , string techMsg
            , string stackTrace
            , Action successCallback = null
            , Action failCallback = null)
        {
            // Nothing is sent unless the error-report switch is on. Missing registry data or app
            // setting become empty strings in the report instead of throwing. The response body is
            // ignored, and both callbacks are optional.
            if (!AppFeatureOption.DEBUG_SWITCH_ERROR_REPORT)
                return;

            string regCode = DataContainer.instance.registryData != null ? DataContainer.instance.registryData.registrationCode : string.Empty;
            ApiErrorReportModel reportModel = new ApiErrorReportModel(
                               DataContainer.instance.appDeviceInfo,
                               regCode,
                               DataContainer.instance.appSetting != null ? DataContainer.instance.appSetting.apiUrl : string.Empty,
                               errorCode,
                               userMsg,
                               techMsg,
                               stackTrace
                               );

            new BaseJsonCommunication<string>(
                        GetUrl_ErrorReport(),
                        "POST",
                        JsonConvert.SerializeObject(reportModel),
                        (s) => { if (successCallback != null) successCallback(); },
                        (s) => { if (failCallback != null) failCallback(); }
                        );
        }

        /// <summary>
        /// Failure codes passed to failCallback: 103 for an unparsable URL or a transport failure,
        /// 120 when the server returns code 911, 100 for any other unsuccessful response, and 102
        /// for an exception during parsing or conversion.
        /// </summary>
        public static void RetrieveAPIV3Root(string url, Action<string, ApiRootModel, ConvertedRootDataModel> successCallback, ErrorCallbackDel failCallback = null)
        {
            // 此行為檢查 URL 是否合法
            try
            {
                // Built only for its exception: an invalid or null URL is reported as code 103
                // without sending a request.
                new Uri(url);
            }
            catch
            {
                if (failCallback != null)
                    failCallback(103, LocalizeReader.GetString("Error_General"), @"APICommunicationService.RetrieveAPIV3Root() uri parser has error. please check url is correct: url=" + url, String.Empty);
                return;
            }

            // 此行為正常運作
            new BaseJsonCommunication<string>(
                url,
                "GET",
                String.Empty,
                (resultStr) =>
                {
                    // errorLevel counts completed steps so that logs show where processing
                    // stopped. For example, an exception inside ConvertApiV3Root leaves it at 4,
                    // and an unsuccessful response is reported at step 2.
                    int errorLevel = 0;
                    try
                    {
                        ApiRootModel rootApiModel = null;
                        ConvertedRootDataModel convertedRootData = null;
                        errorLevel++;

                        // Check if API response is correct or contains error
                        resultStr = resultStr.Trim();
                        errorLevel++;

                        // Reads only the status fields first, so an error response is caught
                        // before the full root model is deserialized.
                        var respCheck = JsonConvert.DeserializeObject<StandardResponseCheckModel>(resultStr);

                        if (!respCheck.success)
                        {
                            Debug.LogError(
                                @"APICommunicationServiceV3.RetrieveAPIRoot() Error at step " +
                                errorLevel +
                                @", msg=" + "\r\n" +
                                @"server response success false, code=" + respCheck.code);
                            if (respCheck.code == 911)
                            {
                                if (failCallback != null)
                                    failCallback(120, LocalizeReader.GetString("Error_General"), "Server give license expire error code back.", string.Empty);
                            }
                            else
                            {
                                if (failCallback != null)
                                    failCallback(100, LocalizeReader.GetString("Error_General"), @"Error at step " + errorLevel + @", msg=" + "\r\n" + @"server response success false, code=" + respCheck.code, string.Empty);
                            }
                            return;
                        }
                        errorLevel++;

                        // Deserialize root model
                        rootApiModel = JsonConvert.DeserializeObject<ApiRootModel>(resultStr);
                        errorLevel++;

                        // Convert API model to data model
                        convertedRootData = ConvertApiV3Root(rootApiModel);
                        errorLevel++;

                        ConvertApiV3Root_PostProcess(rootApiModel, convertedRootData);
                        errorLevel++;

                        if (successCallback != null)
                            successCallback(resultStr, rootApiModel, convertedRootData);
                    }
                    catch (Exception e)
                    {
                        // Unwraps one level so the reported message and stack trace come from the
                        // inner exception when there is one.
                        if (e.InnerException != null)
                            e = e.InnerException;

                        Debug.LogError(@"APICommunicationServiceV3.RetrieveAPIRoot() Error at step " + errorLevel + @", msg=" + "\r\n" + e.Message);
                        if (failCallback != null)
                            failCallback(102, LocalizeReader.GetString("Error_General"), @"Error at step " + errorLevel + @", msg=" + "\r\n" + e.Message, e.StackTrace);
                    }
                },
                (errorTechMsg) =>
                {
                    if (failCallback != null)
                        failCallback(103, LocalizeReader.GetString("Error_Internet_API_Retrieve_Fail"), errorTechMsg, string.Empty);
                }
                );
        }

        /// <summary>
        /// Copies the header fields, converts each loading story, and turns each media entry into a
        /// scene plus its media sources. Every source goes into one shared list, and scenes refer
        /// to sources only by id.
        /// </summary>
        public static ConvertedRootDataModel ConvertApiV3Root(ApiRootModel rootApiModel)
        {
            Debug.Log(@"APICommunicationService.ConvertApiV3Root() called.");

            ConvertedRootDataModel convertedRoot = new ConvertedRootDataModel();

            convertedRoot.updated = rootApiModel.updated;
            convertedRoot.trialVersion = rootApiModel.enableWatermark;
            convertedRoot.googleAnalyticId = rootApiModel.googleAnalyticsID;
            convertedRoot.hubSetting = rootApiModel.CreateHubSettingModel();

            // LoadingStory 轉換
            if (rootApiModel.loadingStory != null && rootApiModel.loadingStory.Length > 0)
            {
                for (int i = 0; i < rootApiModel.loadingStory.Length; i++)
                {
                    var loadingStory = rootApiModel.loadingStory[i];

                    // A negative next means "follow list order": the story points to the next
                    // story's pos, and the last wraps to the first. For example, with pos values
                    // 5, 7, 9 and every next at -1, the links become 7, 9, 5.
                    if (loadingStory.next < 0)
                    {
                        // 相容 v3 格式，若 next 為 -1 時要主動修正 next 值
                        if (i + 1 < rootApiModel.loadingStory.Length)
                        {
                            loadingStory.next = rootApiModel.loadingStory[i + 1].pos;
                        }
                        else
                        {
                            loadingStory.next = rootApiModel.loadingStory[0].pos;
                        }
                    }

                    convertedRoot.loadingTextList.Add(loadingStory.CreateRollingTextModel());
                }
            }

            convertedRoot.startSceneId = rootApiModel.startMedia;

            var sceneDataList = new List<SceneDataModel>();
            var msDataList = new List<MediaSourceData>();

            foreach (var media in rootApiModel.media)
            {
                // 轉換單個場景
                MediaSourceType sourceType = AppUtility.ParseStringToEnum<MediaSourceType>(media.mediaType, MediaSourceType.image);
                // Media type strings that cannot be parsed fall back to image.
                SceneDataModel newScene = new SceneDataModel(media.id, media.name, media.desc, sourceType, media.viewType, media.stereoType);
                newScene.version = media.updated;

                // 轉換場景跳場標籤
                HashSet<int> requiredResources = new HashSet<int>();
                SceneCommandModel endAction = ApiModelUtility.ApiSceneJumpActionIntToCmdModel(media.endAction);
                // resetHiddenScenes adds a command that clears watch counts; otherwise the second
                // command is null.
                SceneCommandModel endHide = media.resetHiddenScenes ? new SceneCommandModel(CommandType.clearWatchCount) : null;
                newScene.SetStartEndCommand(endAction, endHide);


                // 轉換影像來源
                var mediaData = new MediaSourceData(sourceType, media.source.raw);
                // Every media type gets the 4K source. Video repeats the call with all four
                // resolution variants, while other types keep empty lower variants.
                mediaData.SetVideoImageData(media.source.type4K,
                                string.Empty,
                                string.Empty,
                                string.Empty);
                if (sourceType == MediaSourceType.video)
                {
                    mediaData.SetVideoImageData(media.source.type4K,
                                                media.source.type3K,
                                                media.source.typeFullHD,
                                                media.source.typeHD);
                }
                // The main and audio source ids go into requiredResources. The thumbnail id is not
                // added here; it enters other scenes' sets only through menus during
                // post-processing.
                newScene.mediaSourceId = mediaData.id;

                // 轉換聲音來源
                var mediaAudioData = new MediaSourceData(MediaSourceType.audio, media.spatialAudioMedia);
                newScene.mediaAudioSourceId = mediaAudioData.id;

                // 校正場景所需資源
                requiredResources.Add(mediaData.id);
                requiredResources.Add(mediaAudioData.id);

                // 轉換場景縮圖
                var thumbData = new MediaSourceData(MediaSourceType.image, media.thumb);
                newScene.thumbSourceId = thumbData.id;

                // 轉換選單
                SceneCommandModel menuEndAction = ApiModelUtility.ApiSceneJumpActionIntToCmdModel(media.endActionOverride);
                if (media.menu != null && media.menu.items != null && media.menu.items.Length > 0)
                {
                    // The override action is converted even when there is no menu, but it is used
                    // only when the menu has at least one item. The item array is cloned, so the
                    // scene does not share the API model's array.
                    newScene.SetMenu((int[])media.menu.items.Clone(), media.randomOrder, media.maxItems, media.hideItemsAfterPlay, menuEndAction);
                }

                // 轉換單個場景內的互動物件
                newScene.mediaInteractions = ConvertApiV3Root_MI(media.hotspots, requiredResources, msDataList);

                // 轉換自定義互動物件(command)
                newScene.commandWithUI = ConvertApiV3Root_CMD(media.controls);

                // 合併場景所需要的資源id
                newScene.requiredResources.UnionWith(requiredResources);

                // 把場景資料與資源來源加到閉包
                sceneDataList.Add(newScene);
                // The scene's three sources are appended after any hotspot sources that
                // ConvertApiV3Root_MI already added for it.
                msDataList.Add(mediaData);
                msDataList.Add(mediaAudioData);
                msDataList.Add(thumbData);

                //--- New Scene conversion finished ---
            }

            // Assign closure to parameters
            convertedRoot.sceneDataList = sceneDataList;
            convertedRoot.mediaSourceList = msDataList;
            return convertedRoot;
        }

        /// <summary>
        /// A null hotspot array is treated as empty. Each hotspot's required sources are appended
        /// to the shared list, and their ids are added to the calling scene's set.
        /// </summary>
        private static MediaInteractionDataModel[] ConvertApiV3Root_MI(ApiHotspotModel[] hotspotModelArray, HashSet<int> requiredResources, List<MediaSourceData> newSourceData)
        {
            List<MediaInteractionDataModel> miList = new List<MediaInteractionDataModel>();

            foreach (var hotspot in hotspotModelArray ?? new ApiHotspotModel[0])
            {
                var newMI = hotspot.CreateMIData();

                // Add media source data to closure and mark as required resources
                foreach (var requiredSource in hotspot.requiredResources)
                {
                    newSourceData.Add(requiredSource);
                    requiredResources.Add(requiredSource.id);
                }

                // Add newly created MI into closure
                miList.Add(newMI);

                //--- New MI conversion finished ---
            }

            return miList.ToArray();
        }

        /// <summary>
        /// A null control array gives an empty result. Commands are sorted by ascending numeric
        /// type, so types 3, 1, 2 become 1, 2, 3. List.Sort is not stable, so commands with equal
        /// types may swap.
        /// </summary>
        private static SceneCommandModel[] ConvertApiV3Root_CMD(ApiControlElementModel[] actionModelArray)
        {
            List<SceneCommandModel> cmdList = new List<SceneCommandModel>();

            foreach (var action in actionModelArray ?? new ApiControlElementModel[0])
            {
                var newCmd = action.CreateSceneCommandModel();

                // Add command into closure
                cmdList.Add(newCmd);
            }
            if (cmdList != null && cmdList.Count > 1)
                cmdList.Sort((i, j) => { return (int)i.type - (int)j.type; });

            return cmdList.ToArray();
        }

        /// <summary>
        /// Runs after every scene exists, so ids can be resolved. It links related scenes, drops
        /// links to missing ids, adds menu items' thumbnail ids to the menu owner's resources, and
        /// finally removes id 0 from every resource set.
        /// </summary>
        private static void ConvertApiV3Root_PostProcess(ApiRootModel finalRootApiModel, ConvertedRootDataModel finalRootData)
        {
            // 從 API model 抓對應 SceneData model 的設定欄位
            foreach (var media in finalRootApiModel.media)
            {
                var sceneData = finalRootData.GetSceneById(media.id);
                // 填充場景關聯
                sceneData.linkedScenes.UnionWith(media.relatedSceneIds);

                // 整理可能發生場景 id 不存在的情況。
                // 發生可能是因為 API 的來源資料有疏失。
                foreach (var id in new HashSet<int>(sceneData.linkedScenes))
                {
                    // The loop walks a copy of linkedScenes, because removing from a set while
                    // enumerating it would throw.
                    if (finalRootData.GetSceneById(id) == null)
                    {
                        sceneData.linkedScenes.Remove(id);
                    }
                }
            }

            // 找每個場景中使用選單的項目，相關資源補上縮圖資源
            foreach (var sceneData in finalRootData.sceneDataList)
            {
                if (sceneData.HasMenu())
                {
                    // 讀取每個選單項目場景物件資訊
                    foreach (var itemId in sceneData.menuData.menuArray)
                    {
                        // Menu items pointing at missing scenes are skipped. For a menu [4, 6]
                        // where only scene 4 exists, only scene 4's thumbnail id is added.
                        if (finalRootData.GetSceneById(itemId) != null)
                        {
                            sceneData.requiredResources.Add(finalRootData.GetSceneById(itemId).thumbSourceId);
                        }
                    }
                }
            }

            // 整理可能發生對應到 0 的情況
            // 發生可能是因為 API 的來源資料有疏失。
            foreach (var sceneData in finalRootData.sceneDataList)
            {
                // Runs after the menu step, so a 0 added as a thumbnail id is removed as well.
                sceneData.requiredResources.Remove(0);
            }

        }
        #endregion
    }
}
