namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public enum HotspotType
    {
        imageBox,
        videoBox,
        mediaLink,
        menu,
        quiz,
        settings,
        externalLink,
        textBox,
        audio
    }

    public enum HotspotTriggerType
    {
        instant,
        gazeDelay,
        /// <summary>
        /// HotspotElementBase has no case for OnceOnly, so it falls back to gazeDelay there.
        /// </summary>
        OnceOnly
    }

    public enum HotspotLabelShowType
    {
        notShow,
        show,
        onHover
    }

    public enum HotspotColorTheme
    {
        Light,
        Dark
    }
}
