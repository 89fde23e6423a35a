/*
 * Animates a hotspot menu's on/off transition: each animation value sets the content box's opacity
 * directly, while the icon's scale moves the opposite way.
 */
using UnityEngine;

using GalvaRio;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MenuOnOffAnim : HotspotOnOffAnimation
    {
        [SerializeField] CanvasGroup contentBoxCanvasGroup;

        public void SetContentBoxCanvasGroup(CanvasGroup newCG) {
            this.contentBoxCanvasGroup = newCG;
        }

        protected override void UpdateValue(float value) {
            // The on and off ends are swapped for the output, so the icon scales down as the
            // content box alpha rises.
            float mappedValue = value.Mapping(offValue, onValue, onValue, offValue);
            if (iconTransform != null) {
                iconTransform.localScale = new Vector3(mappedValue, mappedValue, mappedValue);
            }
            if(contentBoxCanvasGroup != null) {
                contentBoxCanvasGroup.alpha = value;
            }
        }
    }
}
