/*
 * Shows a quiz hotspot: a question box with answer buttons plus an audio point, both taken from
 * the object pool or created from prefabs. The quiz model is read from the additional data, and
 * loading fills the box, then fetches the question image and audio only when their source ids are
 * positive. Showing resets every answer and plays the question audio. An answer click locks the
 * box, waits the resolve time, plays any answer audio and shows the result; a wrong answer unlocks
 * the box for a retry, while a correct one blocks closing, waits the show-result time and the
 * audio, then hides the hotspot. One AudioContentModel is reused for question and answer audio,
 * with its source id set just before each LoadAudio call.
 */
using GalvaRio;
using GalvaRio.Network;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz;
using PanoramaVideoDemo.Model;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot {
    public class Hotspot_QuizBoxUI : HotspotElementBase {
        [Header("Hotspot_QuizBoxUI")]
        [SerializeField] QuizBoxUIView quizBoxUIPrefab;
        [SerializeField] AudioPointController audioPointPrefab;
        QuizBoxUIView quizBoxUI;

        AudioPointController audioPoint;

        AudioContentModel usedContentModel;

        HotspotData_Quiz quizModel;

        /// <summary>
        /// Set false on each show and true once a correct answer is resolved.
        /// </summary>
        bool answered { get; set; } = false;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData) {
            base.SetAdditionalData(additionalData);
            // The indexer throws KeyNotFoundException when no "HotspotQuizModel" entry is present.
            object quizData = additionalData["HotspotQuizModel"];
            quizModel = AppUtility.JObjectToObject<HotspotData_Quiz>(quizData);

            // Only audioSpatialize is copied here; audioSourceId is filled in before each
            // LoadAudio call.
            usedContentModel = new AudioContentModel();
            usedContentModel.audioSpatialize = model.audioContent.audioSpatialize;
        }

        #region BH Loading
        protected override void Load_Step_Immediate() {
            base.Load_Step_Immediate();
            Load_Step_Immediate_QuizBoxUI();
            Load_Step_Immediate_AudioPoint();
        }

        protected void Load_Step_Immediate_QuizBoxUI() {
            //Load UI
            quizBoxUI = ObjectPoolSystem.RetrieveFromPooling<QuizBoxUIView>("MediaInteractive_Hotspot_Quiz_BoxUI", parentContainer, Vector3.zero, true);
            if (quizBoxUI == null) {
                quizBoxUI = Instantiate(quizBoxUIPrefab, parentContainer, false);
            }
            quizBoxUI.ResetValue();
            quizBoxUI.transform.localPosition = Vector3.zero;
            quizBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));

            switch (model.colorTheme) {
                case HotspotColorTheme.Light:
                    quizBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    quizBoxUI.SetCloseButtonColor(Color.black);
                    break;
            }

            quizBoxUI.CloseRequestEvent += OnFeatureClose;
            quizBoxUI.SetShowCloseButton(!model.hideCloseButton);

            if (contentSwitcher != null) {
                contentSwitcher.SetContentBox(quizBoxUI.GetComponent<RectTransform>());
            }

            // Both text areas are sized from their width alone with a 16:9 height, so a width of
            // 1600 gives 1600 by 900 before CalculateSize.
            quizBoxUI.InitQuiz(quizModel,
                MIManager.CalculateSize(new Vector2(quizModel.questionText.textFieldWidth, quizModel.questionText.textFieldWidth / 16f * 9f)),
                MIManager.CalculateSize(new Vector2(quizModel.answerStyle.textFieldWidth, quizModel.answerStyle.textFieldWidth / 16f * 9f)));
            // Each click reports the answer index and whether the box judged it correct.
            quizBoxUI.OnUserAnsweredEvent += (index, isCorrect) => OnAnswered(index, isCorrect);
        }

        protected void Load_Step_Immediate_AudioPoint() {
            //Load UI
            audioPoint = ObjectPoolSystem.RetrieveFromPooling<AudioPointController>("MediaInteractive_Base_AudioPoint", parentContainer, Vector3.zero, true);
            if (audioPoint == null) {
                audioPoint = Instantiate(audioPointPrefab, parentContainer, false);
            }
            audioPoint.ResetValue();
            audioPoint.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// The image coroutine's yielded values pass through unchanged, while each audio step is
        /// replaced by a one-frame null.
        /// </summary>
        protected override IEnumerator Load_Step_Async() {
            //read base content
            IEnumerator asyncLoadBase = base.Load_Step_Async();
            while (asyncLoadBase.MoveNext()) {
                yield return asyncLoadBase.Current;
            }

            if (quizModel.questionImageSourceId > 0) {
                IEnumerator asyncLoadContent = Load_Step_Async_QuizImageContent();
                while (asyncLoadContent.MoveNext()) {
                    yield return asyncLoadContent.Current;
                }
            }

            if (model.audioContent.audioSourceId > 0) {
                IEnumerator asyncLoadAudio = Load_Step_Async_ContentAudio();
                while (asyncLoadAudio.MoveNext()) {
                    yield return null;
                }
            }
        }

        private IEnumerator Load_Step_Async_QuizImageContent() {
            //prepare image
            bool contentLoaded = false;
            // Both callbacks set contentLoaded, so a failed image load leaves the background
            // unchanged and still ends the wait.
            CacheManager.RetrieveUnityObjAsync<Sprite>(DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(quizModel.questionImageSourceId, false), MIManager.instance, (targetSpr) => {
                quizBoxUI.SetQuestionBackground(targetSpr);
                contentLoaded = true;
            }, (msg) => {
                contentLoaded = true;
            });
            yield return new WaitUntil(() => { return contentLoaded; });
        }

        private IEnumerator Load_Step_Async_ContentAudio() {
            //prepare audio
            usedContentModel.audioSourceId = model.audioContent.audioSourceId;
            audioPoint.LoadAudio(usedContentModel);
            // Loading continues only once IsAudioLoaded reports true, checked each frame.
            yield return new WaitUntil(audioPoint.IsAudioLoaded);
        }
        #endregion

        #region Auto Actions
        /// <summary>
        /// On show the quiz starts fresh: answered is cleared and every answer is reset before the
        /// question audio is reloaded and played.
        /// </summary>
        public override void ActivateContent(bool show, bool immediate = false) {
            base.ActivateContent(show, immediate);
            if (show) {
                answered = false;
                quizBoxUI.ResetAllAnswer();

                if (model.audioContent.audioSourceId > 0) {
                    //play audio and start countdown simultaneously
                    //media source resource won't change, so only set audio source once if applicable only
                    usedContentModel.audioSourceId = model.audioContent.audioSourceId;
                    audioPoint.LoadAudio(usedContentModel);
                    audioPoint.SwitchPlayAudio(true);
                }

            }
            else {
                // Stopping all coroutines cancels a pending OnAnswerClicked_Anim, so a hidden quiz
                // shows no late result and does not hide itself again.
                this.StopAllCoroutines();
                if (audioPoint != null) audioPoint.SwitchPlayAudio(false);
            }
        }




        /// <summary>
        /// The analytics event is sent at click time, before the resolve delay.
        /// </summary>
        private void OnAnswered(int index, bool isCorrect) {
            StartCoroutine(OnAnswerClicked_Anim(index, isCorrect));

            FireAnalyticEvent("Answer", index);
        }

        /// <summary>
        /// The clicked answer is highlighted and locked, the question audio stops and the whole
        /// canvas is blocked; resolveTimeMs is converted to real seconds, so 1500 waits 1.5 s
        /// regardless of timeScale.
        /// </summary>
        IEnumerator OnAnswerClicked_Anim(int index, bool isCorrect) {
            quizBoxUI.SetAnswerActive(index);
            quizBoxUI.SetAnswerInteractable(index, false);
            audioPoint.SwitchPlayAudio(false);

            quizBoxUI.SetCanvasInteractable(false);

            //waiting for resolve time
            yield return new WaitForSecondsRealtime(quizModel.resolveTimeMs / 1000f);

            //play answer audio, if available
            if (quizBoxUI.GetAnswerAudioSourceId(index) > 0) {
                //media source resource won't change, so only set audio source once if applicable only
                usedContentModel.audioSourceId = quizBoxUI.GetAnswerAudioSourceId(index);
                audioPoint.LoadAudio(usedContentModel);
                audioPoint.SwitchPlayAudio(true);
            }

            //show result
            quizBoxUI.SetAnswerResult(index, isCorrect);

            //if correct, prevent re-answer and chance to wait for audio.
            if (isCorrect) {
                answered = true;

                quizBoxUI.SetAllAnswerNoInteract();

                // Closing is blocked on a correct answer because the box hides itself once the
                // result and audio finish.
                quizBoxUI.SetCloseButtonInteractable(false);
            }
            else {
                //allow retry
                quizBoxUI.SetCanvasInteractable(true);
            }

            yield return null;

            // For a correct answer the box waits showResultTimeMs, then polls until the answer
            // audio stops, then hides.
            if (isCorrect) {
                //waiting for show result time
                yield return new WaitForSecondsRealtime(quizModel.showResultTimeMs / 1000f);

                //hide button and stop audio
                while (audioPoint.IsAudioPlaying()) {
                    yield return null;
                }

                ActivateContent(false);
            }

        }
        #endregion


        /// <summary>
        /// base.Unload runs before the box and audio point are reset and pooled.
        /// </summary>
        public override void Unload() {
            base.Unload();
            Unload_QuizBoxUI();
            Unload_AudioPoint();
        }
        protected void Unload_QuizBoxUI() {
            if (quizBoxUI != null) {
                quizBoxUI.ResetValue();
                // Pooled under the same key used when retrieving it; nulling the field makes
                // repeated unloads skip it.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Hotspot_Quiz_BoxUI", quizBoxUI.gameObject);
                quizBoxUI = null;
            }
        }

        protected void Unload_AudioPoint() {
            if (audioPoint != null) {
                audioPoint.ResetValue();
                // Nulling audioPoint makes later checks in ActivateContent skip stopping audio.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Base_AudioPoint", audioPoint.gameObject);
                audioPoint = null;
            }
        }
    }
}
