/*
 * Hotspot element that hosts a settings panel. SetAdditionalData reads the setting model. The
 * immediate load step creates the panel once under this element and fills it, and ActivateContent
 * refreshes the panel after the base class switches content.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    using Model;
    using System.Collections.Generic;
    using UnityEngine;
    using PanoramaVideoDemo.UserSetting;

    public class Hotspot_SettingBoxUI : HotspotElementBase
    {
		[Header("Hotspot_SettingBoxUI")]
		[SerializeField] private UserSettingPanel settingPanelPrefab;

        private UserSettingPanel settingPanelInstance;
        private SettingPanelDataModel settingDataModel;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            base.SetAdditionalData(additionalData);
            // The SettingModel key must be present, since the dictionary indexer throws when it is
            // missing; the raw value is converted to SettingPanelDataModel.
            var settingData = additionalData["SettingModel"];
            this.settingDataModel = AppUtility.JObjectToObject<SettingPanelDataModel>(settingData);
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            // The panel is created only on the first load; a pooled element keeps its panel, and
            // data and close-button visibility are reapplied on every load.
            if (this.settingPanelInstance == null)
            {
                this.Load_Step_Immediate_LoadSettingPanel();
            }

            this.settingPanelInstance.SetSettingPanelData(this.settingDataModel);
            this.settingPanelInstance.closeButton.gameObject.SetActive(!base.model.hideCloseButton);
        }

        protected void Load_Step_Immediate_LoadSettingPanel()
        {
            this.settingPanelInstance = Instantiate(this.settingPanelPrefab, this.transform, false);
            // The close listener is added only here, once per panel, so reloads do not stack
            // listeners.
            this.settingPanelInstance.closeButton.onClick.AddListener(OnFeatureClose);

            RectTransform panelRect = settingPanelInstance.GetComponent<RectTransform>();
            panelRect.localPosition = Vector3.zero;

            if (this.contentSwitcher != null)
            {
                this.contentSwitcher.SetContentBox(panelRect);
                this.contentSwitcher.Switch(false, true);
            }
            
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            if (this.settingPanelInstance != null) this.settingPanelInstance.ReloadContent();
        }
    }

}
