/*
 * Turns a scene-link hotspot's activation into a scene jump. Showing it logs the target, then
 * loads the target scene from the model's scene entry at its start time in milliseconds. The load
 * reuses the streaming choice already selected in DataContainer. Hiding does nothing.
 */
using UnityEngine;
using GalvaRio;
using GalvaRio.Network;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_SceneLinkMarkUI : HotspotElementBase
    {

        public override void ActivateContent(bool show, bool immediate = false)
        {
            if (show)
            { 
                Debug.LogFormat("Hotspot_SceneLinkMarkUI.ActivateContent(true): Ready to jump scene. targetSceneId={0} startTimeMS={1}", model.sceneEntry.targetSceneId, model.sceneEntry.targetSceneStartTimeMs);


                // Without an AppManager instance no load starts, and only an error naming the
                // target scene is logged.
                if (AppManager.instance != null)
                {
                    NavigationManager.StartLoadScene(
                          model.sceneEntry.targetSceneId,
                          DataContainer.instance.selectedSceneStreaming,
                          model.sceneEntry.targetSceneStartTimeMs,
                          true,
                          true
                    );
                }
                else ///这个判断 是测试的时候，添加场景跳跃的时候 方便 测试而添加
                {
                    Debug.LogError("This is test scene. medialink target is " + model.sceneEntry.targetSceneId );
                }
             
            }

        }

    }
}
