/*
 * Provides the behavior that every hotspot element shares. It parses the hotspot JSON into a
 * HotspotData, builds a trigger icon (from the pool or from its prefab) during the immediate load
 * step, streams the marker image during the async step, and returns the icon to the pool on
 * unload. Confirming the icon opens the content through ActivateContent, which also closes any
 * other hotspot that is open. Two static fields shared by all hotspots keep at most one content
 * box open at a time. Subclasses add their own content box in the same load and unload steps and
 * extend ActivateContent.
 */
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using UnityEngine;
using Analytics = PanoramaVideoDemo.Analytics;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public abstract class HotspotElementBase : MIElementBase
    {
        /// <summary>
        /// These fields are static, so every hotspot instance shares them. currentShowHotspot is
        /// the hotspot whose content is open. newShowHotspot is set only while an open is in
        /// progress, so the hotspot being closed can see which one replaces it.
        /// </summary>
        protected static HotspotElementBase currentShowHotspot = null;
        protected static HotspotElementBase newShowHotspot = null;
        
        // =================

        public HotspotData model { get; protected set; }

        [Header("HotspotElementBase")]
        [SerializeField]
        protected Canvas canvas = default;
        
        [SerializeField]
        protected Transform parentContainer = default;

        [SerializeField]
        protected HotspotOnOffAnimation contentSwitcher = default;

        [SerializeField]
        protected InteractiveTriggerUIView triggerIconPrefab = default;
        protected InteractiveTriggerUIView triggerIcon;
        
        public bool contentActivated {get; protected set;} = false;
        
        protected override void Awake()
        {
            base.Awake();
        }

        protected override void SetAdditionalData(Dictionary<string, object> additionalData)
        {
            // The "HotspotModel" entry must be present; the dictionary indexer throws
            // KeyNotFoundException if it is not.
            var hotspotModelJObject = additionalData["HotspotModel"];
            model = hotspotModelJObject.JObjectToObject<HotspotData>();
            
            SetExtraHotspotData(model);
        }
        
        /// <summary>
        /// This hook lets subclasses read extra fields from the parsed model. SetAdditionalData
        /// calls it right after model is assigned.
        /// </summary>
        protected virtual void SetExtraHotspotData(HotspotData _model)
        {
        }
        // -------------------------------------------
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            
            // The trigger icon is built after the base load step, so the base setup is already in
            // place when the icon is configured.
            Load_Step_Immediate_LoadTrigger();
            
            // These reads go through model.audioContent, which the HotspotData constructor
            // creates. They fail only if the JSON sets that key to null explicitly.
            AddInfo("Audio id=" + model.audioContent.audioSourceId);
            AddInfo("marker icon id=" + model.markerIconSourceId);
            AddInfo("image id=" + model.imgSourceId);
        }
        
        protected void Load_Step_Immediate_LoadTrigger()
        {
            // load trigger ui
            triggerIcon = ObjectPoolSystem.RetrieveFromPooling<InteractiveTriggerUIView>("MediaInteractive_Base_InteractiveTriggerUI", parentContainer, Vector3.zero, true);
            // The pool returns null when it has nothing to give. A new copy of the prefab is then
            // parented with worldPositionStays false, so it keeps its local transform.
            if(triggerIcon == null)
                triggerIcon = Instantiate(triggerIconPrefab, parentContainer, false);
            
            // A pooled icon may still hold the state of the hotspot that used it before, so it is
            // reset and re-centred before being configured.
            triggerIcon.ResetValue();
            triggerIcon.transform.localPosition = Vector3.zero;
            
            triggerIcon.SetLabelText(model.label);
            // calculate size
            int calSize = MIManager.CalculateSize((int)initialSize.x);
            Vector2 size = new Vector2(calSize, calSize);
            triggerIcon.SetIconSizeValue(size);
            
            // convert label show type
            InteractiveTriggerUIView.LabelShowType ltype = InteractiveTriggerUIView.LabelShowType.notShow;
            switch (model.labelShow)
            {
                case HotspotLabelShowType.notShow:
                    ltype = InteractiveTriggerUIView.LabelShowType.notShow;
                    break;
                case HotspotLabelShowType.show:
                    ltype = InteractiveTriggerUIView.LabelShowType.show;
                    break;
                case HotspotLabelShowType.onHover:
                    ltype = InteractiveTriggerUIView.LabelShowType.onHover;
                    break;
            }
            // If labelShow matches none of the cases, the label stays at notShow.
            triggerIcon.SetLabelShow(ltype);
            
            // convert trigger type
            InteractiveTriggerUIView.InteractiveTriggerType ttype = InteractiveTriggerUIView.InteractiveTriggerType.gazeDelay;
            switch (model.markerTrigger)
            {
                case HotspotTriggerType.gazeDelay:
                    ttype = InteractiveTriggerUIView.InteractiveTriggerType.gazeDelay;
                    break;
                case HotspotTriggerType.instant:
                    ttype = InteractiveTriggerUIView.InteractiveTriggerType.instant;
                    break;
            }
            // If markerTrigger matches none of the cases, the icon falls back to gazeDelay.
            triggerIcon.SetFeatureTrigger(ttype);
            
            // convert color theme
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                    triggerIcon.SetLabelColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    triggerIcon.SetLabelColor(Color.black);
                    break;
            }

            // Confirming the icon, whether by gaze or instantly, calls OnFeatureTrigger, which
            // logs the event and opens the content.
            triggerIcon.interactiveConfirmedEvent += OnFeatureTrigger;
            
            if(contentSwitcher != null)
                contentSwitcher.SetIconTriggerBox(triggerIcon.GetComponent<RectTransform>());
        }
        
        protected override IEnumerator Load_Step_Async()
        {
            IEnumerator asyncLoadImage = Load_Step_Async_LoadTriggerImage();
            // The nested coroutine is stepped by hand so each yielded value is passed on to the
            // coroutine runner. Subclasses chain onto this method in the same way.
            while (asyncLoadImage.MoveNext())
                yield return asyncLoadImage.Current;
        }
        
        protected IEnumerator Load_Step_Async_LoadTriggerImage()
        {
            bool iconImageLoaded = false;
            
            string markerIconUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(model.markerIconSourceId);
            
            yield return null;

            // Both the success and the error callback set the flag, so a failed download still
            // lets loading finish. When the icon is missing or the URL is empty, loading finishes
            // at once.
            if(triggerIcon != null && !string.IsNullOrEmpty(markerIconUrl))
            {
                triggerIcon.StreamImageFromUrl(markerIconUrl, 
                    ()=>
                    {
                        iconImageLoaded = true;
                    }, 
                    (string errorStr)=>
                    {
                        iconImageLoaded = true;
                    }, MIManager.instance);
            }
            else
            {
                iconImageLoaded = true;
            }
            
            // Loading is held here until one of the callbacks, or the else branch, has set the
            // flag.
            yield return new WaitUntil(()=>
            {
                return iconImageLoaded;
            });
        }
        
        public override void Unload()
        {
            base.Unload();
            
            Unload_Trigger();
        }
        
        protected void Unload_Trigger()
        {
            if(triggerIcon != null)
            {
                triggerIcon.ResetValue();
                // The icon goes back under the same pool key it was taken from. Clearing the field
                // stops a second unload from returning it twice.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Base_InteractiveTriggerUI", triggerIcon.gameObject);
                triggerIcon = null;
            }
        }
        
        protected override void SetShow_Impl(bool show)
        {
            base.SetShow_Impl(show);
            
            // Before initialization only the base show state changes, and the icon and content are
            // left alone.
            if(!initCalled)
                return;
            
            if (triggerIcon != null) triggerIcon.SetInteractable(show);
            
            if(model != null && show && model.autoplay)
            {
                // With autoplay, showing the hotspot opens its content at once, skipping the
                // transition.
                ActivateContent(true, true);
            }

            if (!show && contentActivated)
            {
                // Hiding the hotspot closes open content at once, which also resumes a paused
                // video as handled in ActivateContent.
                ActivateContent(false, true);
            }
        }
        // -------------------------------------------

        protected virtual void OnFeatureTrigger()
        {
            FireAnalyticEvent("Activate");
            ActivateContent(true);
        }
        
        protected virtual void OnFeatureClose()
        {
            FireAnalyticEvent("Deactivate");
            ActivateContent(false);
        }
        
        /// <summary>
        /// When opening, the method marks itself as newShowHotspot, closes the previous open
        /// hotspot (which can see newShowHotspot), records itself as current, and then clears the
        /// marker. For example, if A is open with pauseVideo and B also has pauseVideo, B's open
        /// calls A.ActivateContent(false). A sees newShowHotspot = B with pauseVideo set, so it
        /// does not resume playback, and B then pauses the video again.
        /// </summary>
        public virtual void ActivateContent(bool show, bool immediate = false)
        {
            // close current show hotspot
            if(show)
            {
                newShowHotspot = this;
                
                if(currentShowHotspot != null && currentShowHotspot != this)
                    currentShowHotspot.ActivateContent(false);
                
                currentShowHotspot = this;
                
                newShowHotspot = null;
            }
            else
            {
                // Closing a hotspot that is not the current one leaves currentShowHotspot
                // unchanged.
                if (currentShowHotspot == this)
                    currentShowHotspot = null;
            }

            // pause or continue video
            if(model != null && model.pauseVideo)
            {
                if (show)
                {
                    CommandExecuter.ExecuteCommand(CommandType.pause, null);
                }
                else
                {
                    if(newShowHotspot == null || !newShowHotspot.model.pauseVideo)
                        CommandExecuter.ExecuteCommand(CommandType.playContinue, null);
                }
            }
            
            // sorting render position
            if(canvas != null)
                canvas.sortingOrder = show ? 1 : 0;
            
            // anim switch content
            if(contentSwitcher != null)
            {
                contentSwitcher.Switch(show, immediate);
            }

            // This flag is set last and records the requested state. SetShow_Impl reads it to
            // decide whether hiding must close the content.
            contentActivated = show;
        }
        
        protected virtual void FireAnalyticEvent(string action, int value = 0)
        {
            // The log records the hotspot type, the action, the label and the value. Nothing is
            // logged while model is null.
            if (model != null)
                Analytics.AppAnalytic.LogMediaInteractive(model.type.ToString(), action, model.label, value);
        }
        //----------------------
        
        public override string ToString()
        {
            return "HotspotUIElementBase type=" + model.type.ToString();
        }
    }
}
