/*
 * A hotspot that opens a text box, with an optional audio clip. In the immediate load step it
 * takes a text box from the pool or instantiates its prefab, styles the box from the model's theme
 * and hands it to the content switcher. It does the same for an audio point when an audio source
 * id is given. The async step first finishes the base icon load and then starts the audio load.
 * Opening or closing the content starts or stops the audio, and unloading returns both views to
 * their pools.
 */
using System.Collections;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_TextBoxUI : HotspotElementBase
    {
        [Header("Hotspot_TextBoxUI")]
        [SerializeField]
        TextBoxUIView textBoxUIPrefab = default;

        [SerializeField]
        AudioPointController audioPointPrefab = default;
        
        TextBoxUIView textBoxUI;
        AudioPointController audioPoint;
        
        // ==================
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            
            Load_Step_Immediate_TextBox();
            // An audio point is created only when the audio source id is positive; zero or a
            // negative id means the hotspot has no audio.
            if(model.audioContent != null && model.audioContent.audioSourceId > 0)
                Load_Step_Immediate_AudioPoint();
        }

        protected void Load_Step_Immediate_TextBox()
        {
            // get textbox ui from pool
            textBoxUI = ObjectPoolSystem.RetrieveFromPooling<TextBoxUIView>("MediaInteractive_Base_TextBoxUI", parentContainer, Vector3.zero, true);
            // if none, create a new one
            if(textBoxUI == null)
                textBoxUI = Instantiate(textBoxUIPrefab, parentContainer, false);

            // A pooled box may still hold the previous hotspot's text and colors, so it is reset
            // before use.
            textBoxUI.ResetValue();
            textBoxUI.transform.localPosition = Vector3.zero;
			
            // The title area is hidden when the title is null or empty, and SetText still receives
            // that value.
            if(string.IsNullOrEmpty(model.textTitle))
                textBoxUI.SetEnableTitle(false);
            textBoxUI.SetText(model.textTitle, model.textContent);
            textBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));
            
            // The Light theme gives a 95% opaque white box with black text and a white close
            // button, and Dark reverses those colors. Any other theme keeps the look that
            // ResetValue left.
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                    textBoxUI.SetBackgroundColor(new Color(1f, 1f, 1f, 0.95f));
                    textBoxUI.SetTitleTextColor(Color.black);
                    textBoxUI.SetContentTextColor(Color.black);

                    textBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    textBoxUI.SetBackgroundColor(new Color(0f, 0f, 0f, 0.95f));
                    textBoxUI.SetTitleTextColor(Color.white);
                    textBoxUI.SetContentTextColor(Color.white);

                    textBoxUI.SetCloseButtonColor(Color.black);
                    break;
                default:
                    break;
            }
            
            // The box's close request goes to OnFeatureClose, which logs "Deactivate" and closes
            // the content.
            textBoxUI.CloseRequestEvent += OnFeatureClose;
            // The close button is hidden when hideCloseButton is set.
            textBoxUI.SetShowCloseButton(!model.hideCloseButton);
            
            if(contentSwitcher != null)
                contentSwitcher.SetContentBox(textBoxUI.GetComponent<RectTransform>());
        }
        
        protected void Load_Step_Immediate_AudioPoint()
        {
            // get ui from pool
            audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>("MediaInteractive_Base_AudioPoint", parentContainer, Vector3.zero, true);
            // if none, create a new one
            if(audioPoint == null)
                audioPoint = Instantiate(audioPointPrefab, parentContainer, false);

            audioPoint.ResetValue();
            audioPoint.transform.localPosition = Vector3.zero;
        }
        
        protected override IEnumerator Load_Step_Async()
        {
            IEnumerator asyncLoadBase = base.Load_Step_Async();
            while (asyncLoadBase.MoveNext())
                yield return asyncLoadBase.Current;
            
            // The audio step runs only when the immediate step created an audio point, that is,
            // when a positive audio id was given.
            if (audioPoint != null)
            {
                IEnumerator asyncLoadAudio = Load_Step_Async_ContentAudio();
                while (asyncLoadAudio.MoveNext())
                    yield return null;
            }
        }
        
        IEnumerator Load_Step_Async_ContentAudio()
        {
            audioPoint.LoadAudio(model.audioContent);
            yield return new WaitUntil(audioPoint.IsAudioLoaded);
        }
        
        // ------------------------------------

        public override void ActivateContent(bool show, bool immediate = false)
        {
            // The base class switches the box and the video pause state first, and then audio
            // playback is set to follow the open state.
            base.ActivateContent(show, immediate);
            
            if (audioPoint != null)
            {
                audioPoint.SwitchPlayAudio(show);
            }
        }
        
        // ------------------------------------

        public override void Unload()
        {
            // The base unload returns the trigger icon first; then the text box and the audio
            // point go back to their own pools.
            base.Unload();
            
            Unload_TextBox();
            Unload_AudioPoint();
        }

        protected void Unload_TextBox()
        {
            if(textBoxUI != null)
            {
                textBoxUI.ResetValue();
                // The box is returned under the same key it was taken with. Clearing the field
                // keeps a repeated unload from returning it twice.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Base_TextBoxUI", textBoxUI.gameObject);
                textBoxUI = null;
            }
        }
        
        protected void Unload_AudioPoint()
        {
            if(audioPoint != null)
            {
                audioPoint.ResetValue();
                // The audio point is returned under the key it was taken with, and the field is
                // cleared.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Base_AudioPoint", audioPoint.gameObject);
                audioPoint = null;
            }
        }
    }
}
