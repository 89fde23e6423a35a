using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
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

        private SettingPanelDataModel panelData;

        private UserSettingData setting { get { return DataContainer.instance.userSettingData; } }

        private void Awake()
        {
            controllerToggle.onValueChanged.AddListener(value => setting.enableController = value);
            downloadAllToggle.onValueChanged.AddListener(value => setting.enableDownloadAllMediaAtStart = value);
            googleAnalyticToggle.onValueChanged.AddListener(value => setting.enableGoogleAnalytic = value);
            streamingToggle.onValueChanged.AddListener(value => setting.enableStreaming = value);
        }

        public void SetSettingPanelData(SettingPanelDataModel newData)
        {
            panelData = newData;
            ReloadContent();
        }

        public void ReloadContent()
        {
            if (panelData == null)
            {
                return;
            }
            SetToggle(controllerToggle, panelData.showOptionEnableController, setting.enableController);
            SetToggle(downloadAllToggle, panelData.showOptionEnableDownloadAll, setting.enableDownloadAllMediaAtStart);
            SetToggle(googleAnalyticToggle, panelData.showOptionEnableGoogleAnalytic, setting.enableGoogleAnalytic);
            SetToggle(streamingToggle, panelData.showOptionEnableStreaming, setting.enableStreaming);
        }

        private void SetToggle(Toggle toggle, bool show, bool value)
        {
            toggle.gameObject.SetActive(show);
            toggle.isOn = value;
        }
    }
}
