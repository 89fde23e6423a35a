/*
 * Kinds of media interaction processor: still and simple timer.
 */
namespace PanoramaVideoDemo.MediaInteractive
{
    public enum MIProcessorType
    {
        still,
        simpleTimer
    }
}
