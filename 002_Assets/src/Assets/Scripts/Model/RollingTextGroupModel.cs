/*
 * Represents one loading text entry with its display time and a link to the next entry by id.
 */
namespace PanoramaVideoDemo.Model
{
    public class RollingTextGroupModel
    {
        /// <summary>
        /// Without a time the text stays 5000 ms and nextId is 0; the setters are private, so
        /// values are fixed here.
        /// </summary>
        public RollingTextGroupModel(int _id, string content, int timeMS = TIME_DEFAULT_TEXT_STAY, int _nextId = 0)
        {
            this.id = _id;
            this.textContent = content;
            this.milliSeconds = timeMS;
            this.nextId = _nextId;
        }

        public const int TIME_DEFAULT_TEXT_STAY = 5000; // 5s

        public int id { get; private set; }
        public string textContent { get; private set; }
        public int milliSeconds { get; private set; }
        public int nextId { get; private set; }


    }
}
