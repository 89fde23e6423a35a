/*
 * A hotspot that plays audio content and pulses its trigger icon with the sound. On immediate load
 * it takes an AudioPointController from the object pool, or creates one from the prefab. On async
 * load it asks that controller to load the model's audio. Activation toggles playback, and Update
 * scales the icon toward a value derived from the current audio strength while audio plays. Unload
 * resets the controller and returns it to the pool under the same key it was retrieved with.
 */
using System.Collections;
using PanoramaVideoDemo.Model;
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using GalvaRio.Network;
using UnityEngine;
using UnityEngine.UI;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_AudioMarkUI : HotspotElementBase
    {
        [Header("Hotspot_AudioMarkUI")]
        [SerializeField]
        AudioPointController audioPointPrefab = null;

        AudioPointController audioPoint = null;

        const float minScale = 1f;
        const float maxScale = 1.5f;

        float targetScale;

        protected override void SetExtraHotspotData(HotspotData _model)
        {
            base.SetExtraHotspotData(_model);

            // Each new model starts the pulse target at the resting scale.
            targetScale = minScale;
        }

        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();

            Load_Step_Immediate_AudioPoint();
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

            // Strength checking is switched on here because Update reads GetAudioStrength while
            // playing.
            audioPoint.SetCheckStrength(true);
        }
       
        //lft cycle: load async
        protected override IEnumerator Load_Step_Async()
        {
            IEnumerator asyncLoadBase = base.Load_Step_Async();
            // The base step's yielded values are passed on unchanged, so its waits still take
            // effect in the caller's coroutine.
            while (asyncLoadBase.MoveNext()) { yield return asyncLoadBase.Current; }

            IEnumerator asyncLoadContent = Load_Step_Async_ContentAudio();
            while (asyncLoadContent.MoveNext()) { yield return null; }
        }

        IEnumerator Load_Step_Async_ContentAudio()
        {
            audioPoint.LoadAudio(model.audioContent);
            yield return new WaitUntil(audioPoint.IsAudioLoaded);
        }

        protected override void OnFeatureTrigger()
        {
            // While audio plays, a second trigger closes the feature, unless the marker is
            // OnceOnly; in that case it is ignored. When audio is not playing, the base trigger
            // runs.
            if (audioPoint.IsAudioPlaying())
            {
                if (model.markerTrigger != HotspotTriggerType.OnceOnly)
                {
                    OnFeatureClose();
                }
            }
            else
            {
                base.OnFeatureTrigger();
            }
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);

            // The icon returns to its resting scale on every show or hide, so a pulse that was
            // interrupted does not leave it enlarged.
            if (triggerIcon != null) triggerIcon.transform.localScale = Vector3.one;

            if (audioPoint != null)
            {
                audioPoint.SwitchPlayAudio(show);
            }
        }

        void Update()
        {
            if (audioPoint != null && audioPoint.IsAudioPlaying())
            {
                // The strength is passed to Mapping with the range 0 to 4 and the scale bounds 1
                // to 1.5.
                targetScale = audioPoint.GetAudioStrength().Mapping(0, 4, minScale, maxScale);
                // Each frame moves 30% of the remaining gap. For example, from 1.0 toward 1.5 the
                // first frame gives 1.15.
                var lerped = Mathf.Lerp(triggerIcon.transform.localScale.x, targetScale, 0.3f);
                triggerIcon.transform.localScale = Vector3.one * lerped;
            }
        }

        //life cycle: unload
        public override void Unload()
        {
            base.Unload();

            Unload_AudioPoint();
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
                // Clearing the field makes a repeated Unload do nothing, and it stops Update from
                // touching a pooled object.
                audioPoint = null;
            }
        }
    }
}
