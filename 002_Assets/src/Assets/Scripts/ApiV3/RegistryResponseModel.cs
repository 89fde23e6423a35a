/*
 * Registry reply: a device code, two multi-hub texts and the hub list.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public class RegistryResponseModel
    {
        public string deviceCode { get; set; }
        public string multiHubText1 { get; set; }
        public string multiHubText2 { get; set; }
        public RegistryHubModel[] hubs { get; set; }
    }
}
