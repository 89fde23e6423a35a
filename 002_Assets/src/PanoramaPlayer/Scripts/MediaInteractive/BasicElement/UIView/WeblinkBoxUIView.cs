/*
 * Shows a box whose button opens a stored URL, raises OnWeblinkOpenedEvent for listeners and then
 * asks the base class to close the box. The URL is set through SetUrl and cleared by ResetValue.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    public class WeblinkBoxUIView : BaseBoxUIView
    {
        [Header("WeblinkBoxUIView")]
        [SerializeField]
        Button openLinkButton = null;
        [SerializeField]
        Canvas subCanvas = null;

        //state
        string targetUrl;

        //event
        public event Action OnWeblinkOpenedEvent;

        protected override void Awake()
        {
            base.Awake();
            openLinkButton.onClick.AddListener(OpenLink);

            // overrideSorting lets the sub-canvas use its own sorting order instead of its parent
            // canvas's.
            subCanvas.overrideSorting = true;
        }

        public override void ResetValue()
        {
            base.ResetValue();
            targetUrl = string.Empty;
        }

        public void SetUrl(string newUrl)
        {
            targetUrl = newUrl;
        }

        /// <summary>
        /// The event fires after the URL is handed to the platform and before the close request.
        /// </summary>
        void OpenLink()
        {
            Application.OpenURL(targetUrl);

            if(OnWeblinkOpenedEvent != null)
            {
                OnWeblinkOpenedEvent();
            }
            OnCloseRequestTriggered();
        }
    }
}
