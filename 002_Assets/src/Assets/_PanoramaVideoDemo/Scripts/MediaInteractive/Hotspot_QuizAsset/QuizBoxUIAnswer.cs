/*
 * Drives one quiz answer button: it stores the answer's index and a callback, reports the index
 * when clicked, and offers setters for text, colours, font size, collider size and interactivity,
 * plus an image loaded through the cache.
 */
using UnityEngine;
using UnityEngine.UI;

using GalvaRio.Network;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.Quiz
{
    public class QuizBoxUIAnswer : MonoBehaviour
    {
        [SerializeField] Button answerButton;
        [SerializeField] BoxCollider answerButtonCollider;
        [SerializeField] Text answerText;
        [SerializeField] Image answerImage;

        int index;
        event System.Action<int> clickedEvent;


        private void Awake() {
            // The listener is added once; InitAnswer replaces the callback rather than adding
            // another, so a reused answer reports only to its latest owner.
            answerButton.onClick.AddListener(AnswerClicked);
        }

        public void InitAnswer(string answerStr,int answerIndex, System.Action<int> clickedCallback) {
            answerText.text = answerStr;
            index = answerIndex;

            clickedEvent = clickedCallback;
        }

        public void SetTextColor(Color newTextColor) {
            answerText.color = newTextColor;
        }

        public void SetImageColor(Color imageNewColor) {
            answerImage.color = imageNewColor;
        }

        public void SetTextSize(int fontSize) {
            answerText.fontSize = fontSize;
        }

        /// <summary>
        /// The BoxCollider and the Button are switched together so neither path accepts clicks
        /// while disabled.
        /// </summary>
        public void SetInteractable(bool enableInteract) {
            answerButtonCollider.enabled = enableInteract;
            answerButton.interactable = enableInteract;
        }

        public void SetAnswerSize_Collider(Vector2 newSize) {
            answerButtonCollider.size = newSize;
        }

        public void LoadImage(int sourceId) {
            // The sprite arrives later through LoadImage_SetSprite; the cache's failure callback
            // is not supplied here.
            CacheManager.RetrieveUnityObjAsync<Sprite>(DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(sourceId, false), MIManager.instance, LoadImage_SetSprite);
        }

        /// <summary>
        /// A loaded sprite resets the tint to white and keeps its aspect ratio.
        /// </summary>
        private void LoadImage_SetSprite(Sprite spr) {
            answerImage.sprite = spr;
            answerImage.color = Color.white;
            answerImage.preserveAspect = true;
        }

        // Start is called before the first frame update
        void Start()
        {
        
        }

        /// <summary>
        /// Clicks before InitAnswer sets a callback are ignored.
        /// </summary>
        void AnswerClicked() {
            if (clickedEvent != null) {
                clickedEvent(index);
            }
        }
    }
}
