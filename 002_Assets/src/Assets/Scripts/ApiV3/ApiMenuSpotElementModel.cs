/*
 * Menu entry from the API, converted into a MenuElementItemDataModel that carries the target id,
 * title, start time and subtitle.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiMenuSpotElementModel
    {
        public int targetMediaId { get; set; } //required
        public int position { get; set; } //required
        public int startTime { get; set; } //required
        public bool enabled { get; set; } //required
        public string title { get; set; }
        public string subtitle { get; set; }
        public string coverUrl { get; set; }
        public bool streaming { get; set; }
        public bool download { get; set; }

        /// <summary>
        /// position, enabled, coverUrl, streaming and download are not copied. The cover image id
        /// is set only when coverUrlData is passed.
        /// </summary>
        public MenuElementItemDataModel CreateMenuElement(MediaSourceData coverUrlData = null)
        {
            MenuElementItemDataModel result = new MenuElementItemDataModel(this.targetMediaId, this.title);
            result.targetSceneEntry.targetSceneStartTimeMs = this.startTime;
            result.subtitle = this.subtitle;
            if (coverUrlData != null)
            {
                result.coverImageMediaId = coverUrlData.id;
            }
            return result;
        }
    }
}
