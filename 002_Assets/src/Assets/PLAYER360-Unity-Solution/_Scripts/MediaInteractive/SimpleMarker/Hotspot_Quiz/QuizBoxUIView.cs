/*
 * Shows a quiz question and a fixed pool of answer slots for one quiz hotspot. InitQuiz copies the
 * model answers, optionally shuffles the copy, and fills one slot per answer. Each slot's click
 * goes to OnAnswerClicked, which raises OnUserAnsweredEvent with the slot index and whether that
 * answer is correct. Callers then use the same index to style, lock or look up audio for an
 * answer, so every index means a position in the shuffled display order. InitQuiz must run first,
 * because the styling and lookup methods read quizModel and answerList.
 */
namespace PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz
{
    using PanoramaVideoDemo.MediaInteractive.BasicElement;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using GalvaRio;

    public class QuizBoxUIView : BaseBoxUIView
    {
		[Header("Hotspot Quiz")]
		[SerializeField] private Text questionText;
		[SerializeField] private Image questionTextBackground;
		[SerializeField] private RectTransform questionContainer;
		[SerializeField] private GridLayoutGroup answerGridLayoutGroup;
        /// <summary>
        /// Pre-placed answer slots: slot i shows answerList[i]. There must be at least as many
        /// slots as answers, because InitQuiz takes the slot at each answer's index.
        /// </summary>
        [SerializeField] private List<QuizBoxUIAnswer> answerScripts;
		[SerializeField] private CanvasGroup answerCanvasGroup;
		
        public HotspotData_Quiz quizModel { get; private set; }
        public event Action<int, bool> OnUserAnsweredEvent;

        // ANSWER STYLE
        private enum QuizAnswerStyle
        {
            idle,
            active,
            right,
            wrong,
        }
        /// <summary>
        /// Answers in the order they are displayed. It is a fresh list, so shuffling it does not
        /// reorder quizModel.answers.
        /// </summary>
        private List<HotspotData_Quiz.AnswerContent> answerList;
        
        /// <summary>
        /// Dropping the subscribers keeps a reused box from notifying earlier listeners. Clearing
        /// the sprite undoes SetQuestionBackground.
        /// </summary>
        public override void ResetValue()
        {
            base.ResetValue();
            OnUserAnsweredEvent = null;
            answerCanvasGroup.interactable = true;
            questionTextBackground.sprite = null;
        }
        public void InitQuiz(HotspotData_Quiz hotspotQuizModel,
            Vector2 questionSize, Vector2 answerCellSize)
        {            
            this.quizModel = hotspotQuizModel;

            // SETTING OF QUESTION
            questionText.text = quizModel.questionText.text;
            questionText.color = quizModel.questionText.textColor;
            questionText.fontSize = quizModel.questionText.textSize;
            questionContainer.sizeDelta = questionSize;
            questionTextBackground.color = quizModel.questionText.textBackgroundColor;

            // SETTING OF ANSWER
            answerGridLayoutGroup.cellSize = answerCellSize;

            int index = 0;
            
            // The copy is made before shuffling so that indices into answerList match the slots
            // filled below.
            answerList = new List<HotspotData_Quiz.AnswerContent>(quizModel.answers);
            if(hotspotQuizModel.shuffleAnswers)
            {
                GalvaRioUtility.RandomizeList(answerList);
            }

            // index counts the slots used. With 3 answers and 5 slots, slots 0 to 2 are filled and
            // slots 3 and 4 are hidden by the loop after this one.
            foreach (HotspotData_Quiz.AnswerContent answer in answerList)
            {
                answerScripts[index].gameObject.SetActive(true);
                answerScripts[index].InitAnswer(answer.text, index, OnAnswerClicked);
                this.SetAnswerStyle(answerScripts[index], QuizAnswerStyle.idle);
                answerScripts[index].SetTextColor(quizModel.answerStyle.textColor);
                answerScripts[index].SetTextSize(quizModel.answerStyle.textSize);
                // Sizes the collider from the cell size assigned just above, so the clickable area
                // matches the grid cell.
                answerScripts[index].SetAnswerSize_Collider(answerGridLayoutGroup.cellSize);

                index++;
            }

            /* Deactivate addition unused answer box
             */
            for (int i = index; i < answerScripts.Count; i++)
            {
                answerScripts[i].gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Iterates every slot, including hidden ones, returning each to the idle style and making
        /// it clickable again. It also re-enables the answer canvas and the close button.
        /// </summary>
        public void ResetAllAnswer()
        {
            SetCanvasInteractable(true);
            SetCloseButtonInteractable(true);
            foreach (QuizBoxUIAnswer answerObj in answerScripts)
            {
                SetAnswerStyle(answerObj, QuizAnswerStyle.idle);
                answerObj.SetInteractable(true);
            }
        }
        public void SetCanvasInteractable(bool shouldInteractable)
        {
            answerCanvasGroup.interactable = shouldInteractable;
        }
        public void SetAnswerActive(int index)
        {
            this.SetAnswerStyle(answerScripts[index], QuizAnswerStyle.active);
        }
        public void SetAnswerResult(int index, bool isCorrect)
        {
            if (isCorrect) { SetAnswerStyle(answerScripts[index], QuizAnswerStyle.right); }
            else { SetAnswerStyle(answerScripts[index], QuizAnswerStyle.wrong); }
        }
        public void SetAnswerInteractable(int index, bool interactable)
        {
            answerScripts[index].SetInteractable(interactable);
        }
        public void SetAllAnswerNoInteract()
        {
            foreach (QuizBoxUIAnswer answerObj in answerScripts)
            {
                answerObj.SetInteractable(false);
            }
        }
        
        /// <summary>
        /// Setting the colour to white keeps the sprite from being tinted by the
        /// textBackgroundColor applied in InitQuiz.
        /// </summary>
        public void SetQuestionBackground(Sprite targetSpr)
        {
            questionTextBackground.sprite = targetSpr;
            questionTextBackground.color = Color.white;
            questionTextBackground.preserveAspect = true;
        }

        /// <summary>
        /// index is a display position, so after shuffling it can differ from the answer's position
        /// in quizModel.answers.
        /// </summary>
        public int GetAnswerAudioSourceId(int index)
        {
            return this.answerList[index].audioSourceId;
        }

        public void SetCloseButtonInteractable(bool closeable)
        {
            closeButton.interactable = closeable;
        }

        /// <summary>
        /// Each style uses its image source id when it is positive and otherwise falls back to a
        /// flat colour. For example, an activeImageSourceId of 0 makes the active style paint
        /// activeBackgroundColor. This reads quizModel, so InitQuiz must have run.
        /// </summary>
        private void SetAnswerStyle(QuizBoxUIAnswer answerObj, QuizAnswerStyle newStyle)
        {
            switch (newStyle)
            {
                case QuizAnswerStyle.idle:
                    if (quizModel.answerStyle.defaultImageSourceId <= 0)
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.textBackgroundColor);
                    }
                    else
                    {
                        answerObj.LoadImage(quizModel.answerStyle.defaultImageSourceId);
                    }
                    break;

                case QuizAnswerStyle.active:
                    if (quizModel.answerStyle.activeImageSourceId <= 0)
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.activeBackgroundColor);
                    }
                    else
                    {
                        answerObj.LoadImage(quizModel.answerStyle.activeImageSourceId);
                    }
                    break;
                case QuizAnswerStyle.right:
                    if (quizModel.answerStyle.rightImageSourceId <= 0)
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.rightBackgroundColor);
                    }
                    else
                    {
                        answerObj.LoadImage(quizModel.answerStyle.rightImageSourceId);
                    }
                    break;
                case QuizAnswerStyle.wrong:
                    if (quizModel.answerStyle.wrongImageSourceId <= 0)
                    {
                        answerObj.SetImageColor(quizModel.answerStyle.wrongBackgroundColor);
                    }
                    else
                    {
                        answerObj.LoadImage(quizModel.answerStyle.wrongImageSourceId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Correctness is read from answerList rather than the model, so a click on shuffled slot 2
        /// reports the answer actually shown in that slot.
        /// </summary>
        private void OnAnswerClicked(int index)
        {
            if(OnUserAnsweredEvent != null)
            {
                OnUserAnsweredEvent(index, answerList[index].isCorrect);
            }
        }

    }

}
