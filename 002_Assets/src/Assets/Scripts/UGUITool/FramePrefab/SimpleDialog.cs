using UnityEngine;
using UnityEngine.UI;
using System;
using GalvaRio;

namespace PanoramaVideoDemo.UI
{
    /// <summary>
    /// Simple dialog.
    /// </summary>
    public class SimpleDialog : DialogBase
    {
        [Header ("SimpleDialog")]
        [SerializeField]
        Text questionText;
        [SerializeField]
        Button buttonOK;
        [SerializeField]
        Button buttonCancel;
        [SerializeField]
        Text buttonOKText;
        [SerializeField]
        Text buttonCancelText;

        /// <summary>
        /// The on click action.
        /// </summary>
        Action<bool> onClickAction;

        /// <summary>
        /// Creates the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        /// <param name="newQuestion">New question.</param>
        /// <param name="isTrueFalse">If set to <c>true</c> is true false.</param>
        /// <param name="okButtonStr">Ok button string.</param>
        /// <param name="cancelButtonStr">Cancel button string.</param>
        /// <param name="clickAction">Click action.</param>
        /// <param name="parent">Parent.</param>
        public SimpleDialog CreateDialog(string newQuestion, bool isTrueFalse, string okButtonStr, string cancelButtonStr, Action<bool> clickAction, Transform parent)
        {
            var simpleNewDialog = (SimpleDialog)CreateDialog(parent);

            // set simplify dialog from parameter given
            simpleNewDialog.onClickAction = clickAction;
            simpleNewDialog.questionText.text = newQuestion;

            simpleNewDialog.onClickAction = clickAction;
            if (!isTrueFalse)
            {
                simpleNewDialog.buttonCancel.gameObject.SetActive(false);
            }
            // string
            simpleNewDialog.buttonOKText.text = LocalizeReader.GetString("OK");
            simpleNewDialog.buttonCancelText.text = LocalizeReader.GetString("Cancel");
            if (!string.IsNullOrEmpty(okButtonStr))
            {
                simpleNewDialog.buttonOKText.text = okButtonStr;
            }
            if (!string.IsNullOrEmpty(cancelButtonStr))
            {
                simpleNewDialog.buttonCancelText.text = cancelButtonStr;
            }
            return simpleNewDialog;
        }

        protected override void Awake()
        {
            base.Awake();
            buttonOK.onClick.AddListener(() =>
            {
                OnAnswerClicked(true);
            });
            buttonCancel.onClick.AddListener(() =>
            {
                OnAnswerClicked(false);
            });
        }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            Debug.Log("SimpleDialog created, text=" + questionText.text);
        }



        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <returns>The text.</returns>
        public string GetText()
        {
            return questionText.text;
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="newText">New text.</param>
        public void SetQuestionText(string newText)
        {
            questionText.text = newText;
        }

        private void OnAnswerClicked(bool agree)
        {
            Debug.Log("SimpleDialog answer clicked, agree=" + agree);
            if (onClickAction != null)
            {
                onClickAction(agree);
            }
            // close this dialog
            CloseDialog();
        }
    }
}
