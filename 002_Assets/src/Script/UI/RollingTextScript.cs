/*
 * Cycles through a chain of text entries, one at a time: each slides and fades in, holds for its
 * own duration, then slides and fades out. Entries are keyed by id in a SortedDictionary; rolling
 * starts at the lowest id and follows each entry's nextId, falling back to the lowest id when the
 * next one is missing. Bracketed tokens such as "[x]" are replaced through an optional translation
 * function, and text containing them is refreshed every frame while it holds.
 */
using PanoramaVideoDemo.Model;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PanoramaVideoDemo.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasGroup))]
    public class RollingTextScript : MonoBehaviour
    {
        /// <summary>
        /// Lerp fraction per frame: each frame covers 30% of the remaining distance, so the
        /// animation length depends on frame rate.
        /// </summary>
        const float ANIM_SPEED = 0.3f;

        /// <summary>
        /// Matches a bracketed token including its brackets, so the whole "[x]" is what gets
        /// translated and replaced.
        /// </summary>
        const string MACRO_MATCH_PATTERN = @"\[([^\]]+)\]";

        [SerializeField]
        private Text textComponent;
        private RectTransform textTransform;
        private CanvasGroup textCanvasGroup;

        /// <summary>
        /// Id of the entry being shown; -1 when there are no entries.
        /// </summary>
        private int currentId;
        private SortedDictionary<int, RollingTextGroupModel> rollingTextDict;
        /// <summary>
        /// Handle of the single Rolling loop, so a new text list can stop it before starting
        /// another.
        /// </summary>
        private Coroutine runningCoroutine;

        /// <summary>
        /// Optional; when null, tokens are shown literally.
        /// </summary>
        private Func<string, string> macroTranslationFunc;

        private void Awake()
        {
            textComponent.text = string.Empty;
            textTransform = textComponent.GetComponent<RectTransform>();
            textCanvasGroup = textComponent.GetComponent<CanvasGroup>();

            rollingTextDict = new SortedDictionary<int, RollingTextGroupModel>();
        }

        void Start()
        {

        }

        public void SetTextList(RollingTextGroupModel[] textGroup, Func<string, string> translationFunc = null)
        {
            macroTranslationFunc = translationFunc;

            // Dictionary.Add throws on a duplicate id.
            rollingTextDict.Clear();
            
            foreach(var textModel in textGroup)
            {
                rollingTextDict.Add(textModel.id, textModel);
            }

            StartRolling();
        }

        private void StartRolling()
        {
            if (rollingTextDict.Count <= 0)
            {
                currentId = -1;
            }
            else
            {
                // SortedDictionary enumerates in key order, so First is the lowest id.
                currentId = rollingTextDict.First().Key;
            }
            // Only starts a loop when there is at least one entry.
            if (rollingTextDict.ContainsKey(currentId))
            {
                if (runningCoroutine != null)
                {
                    // Stopping the old loop keeps two loops from animating the same text.
                    StopCoroutine(runningCoroutine);
                }
                runningCoroutine = StartCoroutine(Rolling());
            }
        }

        private bool HasMacro(string fullText)
        {
            if(fullText == null)
            {
                return false;
            }
            MatchCollection matches = Regex.Matches(fullText, MACRO_MATCH_PATTERN);
            return matches.Count > 0;
        }

        private string[] GetMacro(string fullText)
        {
            MatchCollection matches = Regex.Matches(fullText, MACRO_MATCH_PATTERN);
            string[] macros = new string[matches.Count];
            for(int i = 0; i < matches.Count; i++)
            {
                macros[i] = matches[i].ToString();
            }
            return macros;
        }

        private IEnumerator Rolling()
        {
            while (true)
            {
                // The nested enumerators are stepped by hand, one frame per step; the values they
                // yield are ignored.
                var rollIn = Rolling_In();
                while (rollIn.MoveNext())
                {
                    yield return null;
                }

                // Text with tokens is set again every frame so changing translations show live;
                // otherwise a single wait suffices. The duration is milliSeconds / 1000, and the
                // 1f forces float division, so 2500 ms gives 2.5 s, not 2.
                if (HasMacro(rollingTextDict[currentId].textContent))
                {
                    var startTime = Time.time;
                    while(Time.time < startTime + 1f * rollingTextDict[currentId].milliSeconds / 1000)
                    {
                        Rolling_SetText();
                        yield return null;
                    }
                }
                else
                {
                    yield return new WaitForSeconds(1f * rollingTextDict[currentId].milliSeconds / 1000);
                }
                

                var rollOut = Rolling_Out();
                while (rollOut.MoveNext())
                {
                    yield return null;
                }

                MoveToNextText();
            }
        }

        private IEnumerator Rolling_In()
        {
            yield return null;
            
            // The text is set before animating, and pivot x of 1 with alpha 0 puts it, invisible,
            // half its width left of its resting place.
            Rolling_SetText();
            textTransform.pivot = new Vector2(1f, textTransform.pivot.y);
            textCanvasGroup.alpha = 0f;
            yield return null;

            // Lerp never reaches 0.5 exactly, so the loop stops within 0.02 and snaps; the gap
            // shrinks by 0.7 each frame, so from 1 it takes about 10 frames.
            while (textTransform.pivot.x > 0.52f)
            {
                textTransform.pivot = new Vector2(
                    Mathf.Lerp(textTransform.pivot.x, 0.5f, ANIM_SPEED),
                    textTransform.pivot.y);
                textCanvasGroup.alpha =
                    Mathf.Lerp(textCanvasGroup.alpha, 1f, ANIM_SPEED);
                yield return null;
            }
            textTransform.pivot = new Vector2(0.5f, textTransform.pivot.y);
            textCanvasGroup.alpha = 1f;
        }

        private void Rolling_SetText()
        {
            var textContent = rollingTextDict[currentId].textContent;
            if(macroTranslationFunc != null)
            {
                var macros = GetMacro(textContent);
                var translatedMacros = new string[macros.Length];
                for (var i = 0; i < macros.Length; i++)
                {
                    // Each token is passed with its brackets, and Replace swaps every occurrence
                    // of it for the translation.
                    translatedMacros[i] = macroTranslationFunc(macros[i]);
                    textContent = textContent.Replace(macros[i], translatedMacros[i]);
                }
            }
            textComponent.text = textContent;
        }

        private IEnumerator Rolling_Out()
        {
            // Moving the pivot from 0.5 to 0 slides the text right by half its width while it
            // fades out, again about 10 frames.
            while (textTransform.pivot.x > 0.02f)
            {
                textTransform.pivot = new Vector2(
                    Mathf.Lerp(textTransform.pivot.x, 0f, ANIM_SPEED),
                    textTransform.pivot.y);
                textCanvasGroup.alpha =
                    Mathf.Lerp(textCanvasGroup.alpha, 0f, ANIM_SPEED);
                yield return null;
            }
            textTransform.pivot = new Vector2(0f, textTransform.pivot.y);
            textCanvasGroup.alpha = 0f;
        }

        private void MoveToNextText()
        {
            // A missing or null next entry logs an error and restarts at the lowest id, so a chain
            // ending in an unknown id loops back to its start.
            currentId = rollingTextDict[currentId].nextId;

            if (!rollingTextDict.ContainsKey(currentId) || rollingTextDict[currentId] == null)
            {
                Debug.LogError("RollingTextScript.MoveToNextText(), id not exist! currentId=" + currentId);

                currentId = rollingTextDict.First().Key;
            }
        }
    }
}
