/*
 * On Start, after one frame, requests the API root. On success it fills DataContainer with the hub
 * setting, the default user settings (once), the loading texts and the scene collection, and then
 * confirms the load. On failure it logs the error and forwards it to onDataLoadErrorEvent.
 */
using System.Collections;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.ApiV3;
using PanoramaVideoDemo.Service;
using UnityEngine;

namespace PanoramaVideoDemo.ScenePrepare
{
    // 10Prepare: fetches the API root and applies it to DataContainer
    public class APIUpdater : MonoBehaviour
    {
        /// <summary>
        /// Raised with the failure details; with no subscriber, a failure is only logged.
        /// </summary>
        public event ErrorCallbackDel onDataLoadErrorEvent;

        IEnumerator Start()
        {
            // wait 1 frame so that the listeners have subscribed in their Start
            yield return null;

            APICommunicationService.RetrieveAPIV3Root(APICommunicationService.GetUrl_APIV3RootUrl(), OnRetrieveSuccess, OnRetrieveFail);
        }

        private void OnRetrieveSuccess(string resultStr, ApiRootModel rootApiModel, ConvertedRootDataModel rootData)
        {
            Debug.Log("APIUpdater.OnRetrieveSuccess() API root retrieved, scenes=" + rootData.sceneDataList.Count + ", startSceneId=" + rootData.startSceneId);
            DataContainer container = DataContainer.instance;
            // The hub setting is stored first, ahead of the user settings, which take their
            // defaults from it.
            container.SetHubSetting(rootData.hubSetting);

            // the hub's default user settings are applied once
            if (!container.userSettingData.hubValueInited)
            {
                container.userSettingData.SetEditing(true);
                container.userSettingData.SetValueFromSettingData(rootData.hubSetting.defaultUserSettingData);
                // The flag is set while still in editing mode, together with the values.
                container.userSettingData.hubValueInited = true;
                container.userSettingData.SetEditing(false);
            }

            container.SetPrepareScreen(rootData.loadingTextList);
            container.sceneDataManager.SetNewSceneCollectionData(rootData.sceneDataList, rootData.startSceneId, rootData.mediaSourceList);
            // Runs last, once the hub setting, prepare screen and scene data are all in the
            // container.
            container.ConfirmDataLoaded();
        }

        private void OnRetrieveFail(int errorCode, string userMsg, string techMsg, string stackTrace)
        {
            Debug.LogError("APIUpdater.OnRetrieveFail() code=" + errorCode + ", techMsg=" + techMsg);
            if (onDataLoadErrorEvent != null)
            {
                onDataLoadErrorEvent(errorCode, userMsg, techMsg, stackTrace);
            }
        }
    }
}
