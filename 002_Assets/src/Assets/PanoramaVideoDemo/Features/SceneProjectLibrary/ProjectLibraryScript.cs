using System.Collections.Generic;
using GalvaRio.Network;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PanoramaVideoDemo.SceneProjectLibrary
{
    // 05ProjectLibrary (multi-hub mode): registers the device and lists its hubs; a hub's button starts that hub
    public class ProjectLibraryScript : MonoBehaviour
    {
        [SerializeField] private Text descriptionText1;
        [SerializeField] private Text descriptionText2;
        [SerializeField] private Text userMessageText;
        [SerializeField] private Transform hubButtonParent;
        [SerializeField] private Button hubButtonPrefab;

        private void Start()
        {
            userMessageText.text = string.Empty;
            // ShowHubList runs after both success and failure, so a list is always shown.
            APICommunicationService.RegisterDevice(DataContainer.instance.registryData.registrationCode, OnRegisterSuccess, OnRegisterFail);
        }

        private void OnRegisterSuccess(string deviceCode, HubLibraryData hubLibrary)
        {
            Debug.Log("ProjectLibraryScript.OnRegisterSuccess() device registered, deviceCode=" + deviceCode + ", hubs=" + hubLibrary.hubList.Count);
            // Stores the device code returned by registration.
            DataContainer.instance.SetRegistryCode(deviceCode);
            //the registry's hub list holds default hub settings: keep those saved from each hub's API (the trial watermark among them)
            List<HubInfoModel> savedHubs = DataContainer.instance.hubLibraryData.hubList ?? new List<HubInfoModel>();
            foreach (HubInfoModel hub in hubLibrary.hubList)
            {
                // Hubs are matched by hubName. With duplicate names the first saved match is used.
                HubInfoModel savedHub = savedHubs.Find(saved => saved.hubName == hub.hubName);
                if (savedHub != null && savedHub.hubSetting != null)
                {
                    hub.hubSetting = savedHub.hubSetting;
                }
            }
            // Saved only after the merge, so the kept settings are persisted.
            DataContainer.instance.SaveHubEntryInfo(hubLibrary);
            ShowHubList();
        }

        private void OnRegisterFail(string error)
        {
            Debug.LogWarning("ProjectLibraryScript.OnRegisterFail() registration failed, the saved hub list is shown. error=" + error);
            DataContainer.instance.AddUserMessage(error);
            // All pending messages are shown, then cleared so each appears once.
            userMessageText.text = string.Join("\n", DataContainer.instance.appToUserMessage);
            DataContainer.instance.appToUserMessage.Clear();
            ShowHubList();
        }

        private void ShowHubList()
        {
            HubLibraryData hubLibrary = DataContainer.instance.hubLibraryData;
            descriptionText1.text = hubLibrary.descriptionText1;
            descriptionText2.text = hubLibrary.descriptionText2;
            // With no hubs, the descriptions are still shown but no buttons are made.
            if (hubLibrary.hubList == null)
            {
                return;
            }
            for (int i = 0; i < hubLibrary.hubList.Count; i++)
            {
                // Copy per iteration. A lambda capturing i would see its final value, Count.
                int index = i;
                Button hubButton = Instantiate(hubButtonPrefab, hubButtonParent);
                hubButton.GetComponentInChildren<Text>().text = hubLibrary.hubList[i].hubName;
                hubButton.GetComponentInChildren<StreamerUIRawImage>().StartRetrieveImage(hubLibrary.hubList[i].iconUrl, null, null);
                hubButton.onClick.AddListener(() => HubSelected(index));
            }
        }

        private void HubSelected(int index)
        {
            // Index into the saved hub list. It matches the button order because both use the same
            // list.
            DataContainer.instance.SetHubEntry(index);
            SceneManager.LoadScene(AppConstant.SCENE_NAME_PREPARE);
        }
    }
}
