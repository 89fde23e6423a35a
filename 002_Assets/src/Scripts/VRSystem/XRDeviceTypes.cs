namespace PanoramaVideoDemo
{
    public enum XRSystemType
    {
        NoneVR,
        GoogleVR,
        Oculus,
        OpenVR
    }

    public enum XRHeadDeviceType
    {
        None,
        Cardboard,
        Daydream,
        GearVR,
        OculusGo,
        OculusRift,
        HTCVive,
        Unknown
    }

    public enum XRControllerDeviceType
    {
        None,
        OculusGoController,
        GearVRController,
        OculusTouch,
        SteamVRGenericController
    }
}
