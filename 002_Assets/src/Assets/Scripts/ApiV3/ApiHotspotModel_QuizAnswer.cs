/*
 * One quiz answer: its text, correctness flag and audio URL.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiHotspotModel_QuizAnswer
    {
        public string text { get; set; }
        public bool correct { get; set; }
        public string audioUrl { get; set; }
    }
}
