using System;

namespace PanoramaVideoDemo.Model
{
    [Serializable]
    public class AppSettingModel
    {
        public AppSettingModel() { }

        // Always try to set api-root domain path only. relative path is automatically added.
        public string apiUrl { get; set; }
        public bool enableMultiHub { get; set; }

        public override string ToString()
        {
            return $"apiUrl={apiUrl}\r\n enableMultiHub={enableMultiHub}";
        }
    }
}
