/*
 * Fades a scene's UI groups and light in with the switch animation value while fading a media
 * blocker out, so one rises as the other falls. Whether the canvas groups can be used follows the
 * on/off status, not the fade value.
 */
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.ExComponent;
using PanoramaVideoDemo.UI;
using PanoramaVideoDemo.MediaMesh;
using UnityEngine;
namespace PanoramaVideoDemo
{
    public class MediaSceneOnOffAnim : SimpleSwitchAnimationBase
    {
        protected override float valueSpeed { get { return 6; } }
        protected override bool defaultStatus { get { return defaultOn; } }
        [SerializeField] protected bool defaultOn = false;
        [Space(10), SerializeField] private MeshRenderer mediaBlocker = null;
        [SerializeField] private List<CanvasGroup> canvasGroup = null;
        [SerializeField] private Light sceneLight = null;

        /// <summary>
        /// Lets other code choose the blocker at runtime; passing null stops UpdateValue from
        /// touching any blocker.
        /// </summary>
        public void SetMediaBlocker(MeshRenderer blockerRenderer)
        {
            mediaBlocker = blockerRenderer;
        }

        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);
            if (canvasGroup != null && canvasGroup.Count > 0)
            {
                foreach (CanvasGroup g in canvasGroup)
                {
                    if (g != null)
                    {
                        g.interactable = status;
                        g.blocksRaycasts = status;
                    }
                }
            }
        }
        protected override void UpdateValue(float value)
        {
            if (canvasGroup != null && canvasGroup.Count > 0)
            {
                foreach (CanvasGroup g in canvasGroup)
                {
                    if (g != null) { g.alpha = value; }
                }
            }
            if (sceneLight != null)
            {
                // The light is switched off at or below offValue and back on above it; the enabled
                // checks write only when the state changes.
                if (value <= offValue) { if (sceneLight.enabled) { sceneLight.enabled = false; } }
                else { if (!sceneLight.enabled) { sceneLight.enabled = true; } }
                sceneLight.intensity = value;
            }
            if (mediaBlocker != null)
            {
                // Inverse of the fade: a value of 0.25 gives the blocker alpha 0.75, and a value
                // of 1 makes it fully clear.
                mediaBlocker.material.color = new Color(0, 0, 0, 1 - value);
            }
        }
    }
}
