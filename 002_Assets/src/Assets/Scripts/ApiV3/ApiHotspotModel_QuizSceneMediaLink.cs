/*
 * Quiz link naming a target media id and a start time.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiHotspotModel_QuizSceneMediaLink
    {
        public string targetMediaId { get; set; }
        public int startTime { get; set; }
    }
}
