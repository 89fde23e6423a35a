/*
 * Dispatches scene commands. Listeners registered for a CommandType run first, then a switch
 * performs the built-in navigation for that type. Jumps go through
 * NavigationManager.StartLoadScene with the streaming mode of the last selected scene. Back and
 * home fall back to the navigation back action or the start scene when the target id is 0 or less.
 * A registered listener does not stop the built-in case from running; it only silences the
 * not-implemented log for types the switch does not handle.
 */
using UnityEngine;
using System.Collections.Generic;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Command executer.
    /// </summary>
    public static class CommandExecuter
    {
        /// <summary>
        /// Holds one multicast delegate per command type. A key stays in the dictionary with a null
        /// value after its last listener is removed.
        /// </summary>
        private static Dictionary<CommandType, System.Action<SceneCommandParameterModel>> commandOverride = new Dictionary<CommandType, System.Action<SceneCommandParameterModel>>();

        /// <summary>
        /// Add command override. Command override will make the caller handle command excution,
        /// and try to intercept the default exectuer to do its job.
        /// </summary>
        /// <param name="cmdType">Command type.</param>
        /// <param name="callback">Callback.</param>
        public static void AddCommandOverride(CommandType cmdType, System.Action<SceneCommandParameterModel> callback)
        {
            // Seeding the key with null lets += combine on an existing entry. Adding the same
            // callback twice makes it run twice for each command.
            if (!commandOverride.ContainsKey(cmdType))
            {
                commandOverride[cmdType] = null;
            }
            commandOverride[cmdType] += callback;
        }

        /// <summary>
        /// Removes command override..
        /// </summary>
        /// <param name="cmdType">Command type.</param>
        /// <param name="callback">Callback.</param>
        public static void RemoveCommandOverride(CommandType cmdType, System.Action<SceneCommandParameterModel> callback)
        {
            // Removing a callback that was never added leaves the entry as it was.
            if (commandOverride.ContainsKey(cmdType))
            {
                commandOverride[cmdType] -= callback;
            }
        }

        /// <summary>
        /// Execute a command, this method is similar to NavigationManager.NavToScene()
        /// </summary>
        /// <param name="cmdType">Command type.</param>
        /// <param name="param">Parameter.</param>
        public static void ExecuteCommand(CommandType cmdType, SceneCommandParameterModel param)
        {
            Debug.Log("CommandExecuter.ExecuteCommand type=" + cmdType + " param=" + param);
            bool commandOverrided = false;
            // The null check covers keys whose listeners have all been removed.
            if (commandOverride.ContainsKey(cmdType) && commandOverride[cmdType] != null)
            {
                commandOverride[cmdType](param);
                commandOverrided = true;
            }
            switch (cmdType)
            {
                case CommandType.none:
                    //Do nothing
                    break;
                // previous and forward both push onto the back stack and pass the entry's start
                // time. For previous, forward, back and home, param and its targetSceneEntry must
                // not be null.
                case CommandType.previous:
                    SceneJump(param.targetSceneEntry.targetSceneId, true, param.targetSceneEntry.targetSceneStartTimeMs);
                    break;
                case CommandType.forward:
                    SceneJump(param.targetSceneEntry.targetSceneId, true, param.targetSceneEntry.targetSceneStartTimeMs);
                    break;
                case CommandType.back:
                    // For ids of 0 or less the navigation back action runs instead of a jump.
                    if (param.targetSceneEntry.targetSceneId <= 0)
                    {
                        BackAction();
                    }
                    else
                    {
                        SceneJump(param.targetSceneEntry.targetSceneId, true, param.targetSceneEntry.targetSceneStartTimeMs);
                    }
                    break;
                case CommandType.home:
                    // With no target, the fallback jump uses the defaults: it stacks back and
                    // starts at time 0.
                    if (param.targetSceneEntry.targetSceneId <= 0)
                    {
                        //Home scene was not defined, force jump to first scene of first project
                        SceneJump(DataContainer.instance.sceneDataManager.GetStartSceneData(DataContainer.instance.startAsStreaming).id);
                    }
                    else
                    {
                        SceneJump(param.targetSceneEntry.targetSceneId, true, param.targetSceneEntry.targetSceneStartTimeMs);
                    }
                    break;
                case CommandType.backToHubSelector:
                    NavigationManager.ReturnToHubSelector();
                    break;
                case CommandType.debugRefresh:
                    NavigationManager.RestartHub();
                    break;
                case CommandType.clearWatchCount:
                    DataContainer.instance.sceneDataManager.ClearAllSceneWatchCount();
                    break;
                default:
                    if (!commandOverrided)
                    {
                        Debug.Log("CommandExecuter.ExecuteCommand() this command is not implemented, type=" + cmdType);
                    }
                    break;
            }
        }

        private static void SceneJump(int sceneId, bool stackBack = true, int startTime = 0)
        {
            // The streaming flag is taken from the last selected scene, so a command replays in
            // the same mode as the scene that issued it.
            NavigationManager.StartLoadScene(sceneId, DataContainer.instance.selectedSceneStreaming, startTime, stackBack, true, null); //Same mode as last play scene
        }

        private static void BackAction()
        {
            NavigationManager.DoSceneBack();
        }
    }
}
