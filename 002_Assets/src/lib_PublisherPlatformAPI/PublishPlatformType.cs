namespace PanoramaVideoDemo.Service
{
    public enum PublishPlatformType
    {
        GooglePlayStore
    }
}
