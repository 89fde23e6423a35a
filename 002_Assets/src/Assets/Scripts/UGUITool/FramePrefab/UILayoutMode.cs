namespace PanoramaVideoDemo.UI
{
    /// <summary>
    /// Layout options for frame prefabs: grid, horizontal or vertical.
    /// </summary>
    public enum UILayoutMode
    {
        Grid,
        Horizontal,
        Vertical
    }
}
