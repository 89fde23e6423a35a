namespace PanoramaVideoDemo.Model
{
    /// <summary>
    /// Optional Buttons that user didn't specifically asked are being hidden from the UI
    /// </summary>
    public class SettingPanelDataModel
    {
        public SettingPanelDataModel() { }

        #region Menu Preferences

        public bool showOptionEnableController { get; set; }
        public bool showOptionEnableDownloadAll { get; set; }
        public bool showOptionEnableGoogleAnalytic { get; set; }
        public bool showOptionEnableStreaming { get; set; }

        #endregion

        #region Link Buttons

        public bool showButtonDataPolicy { get; set; }
        public bool showButtonCookieNotice { get; set; }
        public bool showButtonImprint { get; set; }

        #endregion
    }
}
