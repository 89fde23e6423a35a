/*
 * Loading-story entry from the API, turned into a RollingTextGroupModel by passing pos, text,
 * duration and next unchanged.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiLoadingMsg
    {
        public int pos { get; set; }
        public string text { get; set; }
        public int duration { get; set; }
        public int next { get; set; }

        public RollingTextGroupModel CreateRollingTextModel()
        {
            return new RollingTextGroupModel(this.pos, text, duration, next);
        }
    }
}
