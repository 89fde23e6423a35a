/*
 * Callback for objects told when stereo mode is turned on or off.
 */
namespace PanoramaVideoDemo
{
    public interface IStereoModeChangedListener
    {
        void OnStereoModeChanged(bool enable);
    }
}
