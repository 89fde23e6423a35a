/*
 * Marker kinds; their names serve as the data model's type string.
 */
namespace PanoramaVideoDemo.MediaInteractive.SimpleMarker
{
    public enum SimpleMarkerType
    {
        markerImage,
        markerText
    }
}
