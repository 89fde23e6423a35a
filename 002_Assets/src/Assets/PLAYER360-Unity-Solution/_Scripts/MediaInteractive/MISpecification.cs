using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.MediaInteractive
{
    public static class MISpecification
    {
        /// <summary>
        /// MISpecification Class Make decision whether MIElement can be created, even with given custom data.
        /// </summary>
        public static bool CanCreateMIElement(MediaInteractionDataModel mid)
        {
            if(mid.miType.Equals(nameof(HotspotType.externalLink)))
            {
                if(VRSystemService.xrHeadDevice == XRHeadDeviceType.GearVR
                    || VRSystemService.xrHeadDevice == XRHeadDeviceType.OculusGo)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
