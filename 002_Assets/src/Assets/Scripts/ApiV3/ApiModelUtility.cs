/*
 * Maps an API end-action integer to a scene command.
 */
namespace PanoramaVideoDemo.Model.ApiV3
{
    public static class ApiModelUtility
    {
        public static SceneCommandModel ApiSceneJumpActionIntToCmdModel(int apiCommandInt)
        {
            SceneCommandModel result;
            // -1 means back, and 0 means no command (null). Any other value is a forward jump to
            // that scene id, e.g. 12 jumps to scene 12.
            if (apiCommandInt == -1)
            {
                result = new SceneCommandModel(CommandType.back);
            }
            else if (apiCommandInt == 0)
            {
                result = null;
            }
            else
            {
                result = new SceneCommandModel(CommandType.forward);
                result.parameters.targetSceneEntry.targetSceneId = apiCommandInt;
            }

            return result;
        }
    }
}
