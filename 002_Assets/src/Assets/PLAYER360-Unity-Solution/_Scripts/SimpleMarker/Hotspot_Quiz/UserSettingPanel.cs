/*
 * Settings panel in which four toggles write straight into the shared user settings on every
 * change. Three buttons open dialogs with the hub's data policy, cookie notice and imprint texts.
 * SetSettingPanelData stores which options are visible and refreshes the panel from the current
 * settings. ReloadContent can be called again later to refresh it.
 */
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using PanoramaVideoDemo.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.UserSetting
{
    public class UserSettingPanel : MonoBehaviour
    {
        public Button closeButton;
        [SerializeField] private Toggle controllerToggle;
        [SerializeField] private Toggle downloadAllToggle;
        [SerializeField] private Toggle googleAnalyticToggle;
        [SerializeField] private Toggle streamingToggle;
        [SerializeField] private Button dataPolicyButton;
        [SerializeField] private Button cookieNoticeButton;
        [SerializeField] private Button imprintButton;

        private SettingPanelDataModel panelData;

        /// <summary>
        /// Both properties read DataContainer.instance on every access, so they always reach the
        /// current settings objects.
        /// </summary>
        private UserSettingData setting { get { return DataContainer.instance.userSettingData; } }

        private HubSettingModel hubSetting { get { return DataContainer.instance.hubSetting; } }

        private void Awake()
        {
            // These listeners also fire when ReloadContent sets isOn to a new value, which writes
            // that same value back.
            controllerToggle.onValueChanged.AddListener(value => setting.enableController = value);
            downloadAllToggle.onValueChanged.AddListener(value => setting.enableDownloadAllMediaAtStart = value);
            googleAnalyticToggle.onValueChanged.AddListener(value => setting.enableGoogleAnalytic = value);
            streamingToggle.onValueChanged.AddListener(value => setting.enableStreaming = value);
            // The dialog text is read from hubSetting at click time, not when the listener is
            // added.
            dataPolicyButton.onClick.AddListener(() => PersistantCanvas.ShowSimpleDialog(hubSetting.dataPolicy, false, null));
            cookieNoticeButton.onClick.AddListener(() => PersistantCanvas.ShowSimpleDialog(hubSetting.cookieNotice, false, null));
            imprintButton.onClick.AddListener(() => PersistantCanvas.ShowSimpleDialog(hubSetting.imprint, false, null));
        }

        public void SetSettingPanelData(SettingPanelDataModel newData)
        {
            panelData = newData;
            ReloadContent();
        }

        public void ReloadContent()
        {
            // Until panel data arrives, the toggles and buttons are left as they are.
            if (panelData == null)
            {
                return;
            }
            // Hidden toggles still get the current value.
            SetToggle(controllerToggle, panelData.showOptionEnableController, setting.enableController);
            SetToggle(downloadAllToggle, panelData.showOptionEnableDownloadAll, setting.enableDownloadAllMediaAtStart);
            SetToggle(googleAnalyticToggle, panelData.showOptionEnableGoogleAnalytic, setting.enableGoogleAnalytic);
            SetToggle(streamingToggle, panelData.showOptionEnableStreaming, setting.enableStreaming);
            dataPolicyButton.gameObject.SetActive(panelData.showButtonDataPolicy);
            cookieNoticeButton.gameObject.SetActive(panelData.showButtonCookieNotice);
            imprintButton.gameObject.SetActive(panelData.showButtonImprint);
        }

        private void SetToggle(Toggle toggle, bool show, bool value)
        {
            toggle.gameObject.SetActive(show);
            toggle.isOn = value;
        }
    }
}
