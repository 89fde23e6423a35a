/*
 * Enums for the data model: media kinds and qualities, control commands, scene view and stereo
 * layouts, and menu templates.
 */
namespace PanoramaVideoDemo.Model
{
    public enum MediaSourceType
    {
        image,
        video,
        audio
    }

    // compared as numbers: a lower value is a higher quality
    public enum MediaSourceQualityType
    {
        /// <summary>
        /// type_raw is 0, the highest quality, and type_HD is 4, the lowest.
        /// </summary>
        type_raw,
        type_4K,
        type_3k,
        type_fullHD,
        type_HD
    }

    // the order of the control buttons (DynamicUIConstant)
    public enum CommandType
    {
        clearWatchCount,
        debugRefresh,
        backToHubSelector,
        none,
        back,
        home,
        previous,
        play,
        pause,
        playPause,
        playbackSpeed,
        forward,
        audioVolume,
        playbackPosition,
        playContinue
    }

    public enum SceneViewType
    {
        sphere,
        cube,
        v_Sphere,
        v_Sphere_Stereo
    }

    public enum SceneStereoType
    {
        none,
        topBottom,
        leftRight
    }

    public enum MenuTemplate
    {
        /// <summary>
        /// The @ lets the keyword default serve as a member name.
        /// </summary>
        @default
    }
}
