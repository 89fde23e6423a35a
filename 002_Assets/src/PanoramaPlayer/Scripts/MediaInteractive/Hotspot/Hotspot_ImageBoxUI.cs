/*
 * A hotspot that shows an image box, with optional audio. Immediate load takes an ImageBoxUIView
 * from the pool, or creates one from the prefab. It sizes the box, colors the close button by
 * theme, and routes its close request to OnFeatureClose. An audio point is added only when the
 * model has audio content with a positive source id. Async load runs the base step, then streams
 * the image, then loads audio if an audio point exists. ActivateContent toggles audio playback,
 * and Unload returns both views to the pool.
 */
using System.Collections;
using PanoramaVideoDemo.Model;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using GalvaRio.Network;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_ImageBoxUI : HotspotElementBase
    {
        [Header("Hotspot_ImageBoxUI")]
        [SerializeField]
        ImageBoxUIView imageBoxUIPrefab = null;
        [SerializeField]
        AudioPointController audioPointPrefab = null;

        ImageBoxUIView imageBoxUI = null;
        AudioPointController audioPoint = null;

         
        //life cycle: load immediate
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            Load_Step_Immediate_ImageBox();

            // A missing audioContent or a source id of zero or less means there is no audio, so
            // audioPoint stays null, and later steps check it before use.
            if (model.audioContent != null && model.audioContent.audioSourceId > 0)
            {
                Load_Step_Immediate_AudioPoint();
            }
        }
        
        protected void Load_Step_Immediate_ImageBox()
        {
            imageBoxUI = ObjectPoolSystem.RetrieveFromPooling<ImageBoxUIView>(
                "MediaInteractive_Base_ImageBoxUI",
                parentContainer,
                Vector3.zero,
                true
            );
            if (imageBoxUI == null)
            {
                imageBoxUI = Instantiate(imageBoxUIPrefab, parentContainer, false);
            }
            // ResetValue clears state left by a previous user of the pooled instance before this
            // hotspot configures it.
            imageBoxUI.ResetValue();
            imageBoxUI.transform.localPosition = Vector3.zero;
            imageBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));

            // A theme other than Light or Dark leaves the close button color as ResetValue left
            // it.
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                   imageBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    imageBoxUI.SetCloseButtonColor(Color.black);
                    break;
            }

            imageBoxUI.CloseRequestEvent +=  OnFeatureClose;
            imageBoxUI.SetShowCloseButton(!model.hideCloseButton);

            if (contentSwitcher != null)
            {
                // The content switcher gets the box's RectTransform so it can act on the box
                // itself.
                contentSwitcher.SetContentBox(imageBoxUI.GetComponent<RectTransform>());
            }
        }

        protected void Load_Step_Immediate_AudioPoint()
        {

            audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>(
                 "MediaInteractive_Base_AudioPoint",
                 parentContainer,
                 Vector3.zero,
                 true
            );
            if (audioPoint == null)
            {
                audioPoint = Instantiate(audioPointPrefab, parentContainer, false);

            }
            audioPoint.ResetValue();
            audioPoint.transform.localPosition = Vector3.zero;
        }


        //lft cycle: load async
        protected override IEnumerator Load_Step_Async()
        {
            IEnumerator asyncLoadBase = base.Load_Step_Async();
            while (asyncLoadBase.MoveNext()) { yield return asyncLoadBase.Current; }

            IEnumerator asyncLoadContent = Load_Step_Async_ContentImage();
            while (asyncLoadContent.MoveNext()) { yield return null; }

            // The audio step is skipped when immediate load created no audio point.
            if (audioPoint != null)
            {
                IEnumerator asyncLoadAudio = Load_Step_Async_ContentAudio();
                while (asyncLoadAudio.MoveNext()) { yield return null; }
            }
        }

        IEnumerator Load_Step_Async_ContentImage()
        {
            bool contentImageLoaded = false;

            // The image URL is requested at raw quality.
            string imageUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(
                model.imgSourceId,
                false,
                MediaSourceQualityType.type_raw
            );
            imageBoxUI.StreamImageFromUrl(
                imageUrl,
                delegate
                {
                    // The flag is set on both success and failure, so the wait below always ends,
                    // even when the image fails to load. The box is resized only on success, once
                    // the image is present.
                    contentImageLoaded = true;
                    imageBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));
                },
                 delegate (string eMsg)
                 {
                    contentImageLoaded = true;
                },
                MIManager.instance
            );

            yield return new WaitUntil(() =>
                contentImageLoaded
            );
        }

        IEnumerator Load_Step_Async_ContentAudio()
        {
            audioPoint.LoadAudio(model.audioContent);
            yield return new WaitUntil(audioPoint.IsAudioLoaded);

        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);

            if (audioPoint != null)
            {
                audioPoint.SwitchPlayAudio(show);
            }
        }

        //life cycle: unload
        public override void Unload()
        {
            base.Unload();

            // The image box and the audio point are unloaded in turn. Each one returns to the pool
            // under the key it was retrieved with, and its field is nulled so a second Unload does
            // nothing.
            Unload_ImageBox();
            Unload_AudioPoint();
        }

        protected void Unload_ImageBox()
        {
            if (imageBoxUI != null)
            {
                imageBoxUI.ResetValue();
                ObjectPoolSystem.AddToPooling(
                    "MediaInteractive_Base_ImageBoxUI",
                    imageBoxUI.gameObject
                );
                imageBoxUI = null;
            }
        }
         
        protected void Unload_AudioPoint()
        {
            if (audioPoint != null)
            {
                audioPoint.ResetValue();
                ObjectPoolSystem.AddToPooling(
                     "MediaInteractive_Base_AudioPoint",
                     audioPoint.gameObject
                 );
                audioPoint = null;
            }
        }
    }
}
