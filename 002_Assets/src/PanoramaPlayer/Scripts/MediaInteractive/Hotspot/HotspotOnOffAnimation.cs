/*
 * Drives a hotspot's open and close transition. The base switch animation feeds a value into
 * UpdateValue, which scales the content box by that value, scales the icon in the opposite
 * direction, and fades the content box's CanvasGroup alpha. Hotspot elements pass in their icon
 * and content box at load time through the two setters.
 */
using GalvaRio;
using GalvaRio.ExComponent;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class HotspotOnOffAnimation : SimpleSwitchAnimationBase
    {
        [SerializeField]
        protected RectTransform iconTransform = default;
        [SerializeField]
        protected RectTransform contentboxTransform = default;
        protected CanvasGroup contentboxCanvasGroup;
        [SerializeField]
        protected bool updateTransform = true;
        
        protected override void Awake()
        {
            base.Awake();

            // If the content box was assigned in the Inspector, its CanvasGroup is picked up here
            // so that alpha fading works without calling SetContentBox.
            if(contentboxCanvasGroup == null && contentboxTransform != null)
                contentboxCanvasGroup = contentboxTransform.GetComponent<CanvasGroup>();
        }
        
        public void SetIconTriggerBox(RectTransform newTransform)
        {
            this.iconTransform = newTransform;
        }
        
        public void SetContentBox(RectTransform newTransform)
        {
            this.contentboxTransform = newTransform;
            // The CanvasGroup is refreshed together with the box so the fade follows the new box.
            // Passing null clears both.
            this.contentboxCanvasGroup = newTransform != null ? newTransform.GetComponent<CanvasGroup>() : null;
        }

        protected override void UpdateValue(float value)
        {
            if (updateTransform)
            {
                if (contentboxTransform != null)
                    contentboxTransform.localScale = new Vector3(value, value, value);
                
                if (iconTransform != null)
                {
                    // The target range is passed reversed, so the icon scale runs opposite to the
                    // content scale: at onValue the icon gets offValue, and the other way round.
                    float scaleIcon = value.Mapping(offValue, onValue, onValue, offValue);
                    iconTransform.localScale = new Vector3(scaleIcon, scaleIcon, scaleIcon);
                }
            }
            
            // Alpha follows the value even when updateTransform is false, which gives a fade-only
            // transition.
            if(contentboxCanvasGroup != null)
                contentboxCanvasGroup.alpha = value;
        }
    }
}
