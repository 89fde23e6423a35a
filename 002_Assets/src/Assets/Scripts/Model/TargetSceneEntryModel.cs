/*
 * Points to a scene by id and the millisecond time to start it.
 */
namespace PanoramaVideoDemo.Model
{
    public class TargetSceneEntryModel
    {
        public TargetSceneEntryModel() { }

        public int targetSceneId { get; set; }
        public int targetSceneStartTimeMs { get; set; }
    }
}
