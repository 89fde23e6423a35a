/*
 * A clickable trigger icon with a text label for interactive media elements, which raises
 * interactiveConfirmedEvent when the user confirms it. A caller first prepares it with ResetValue
 * and the Set methods, then optionally streams the icon image from a URL. SetFeatureTrigger picks
 * the confirm path: the ray entering the button, or the button's onClick that Awake wires up.
 * SetLabelShow hooks the label's visibility to the ray events. SetIconSize keeps the button rect
 * and its collider matched to iconWidth and to the icon texture's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GalvaRio;
using GalvaRio.CustomInput;
using GalvaRio.Network;

namespace PanoramaVideoDemo.MediaInteractive.BasicElement
{
    public class InteractiveTriggerUIView : MonoBehaviour
    {
        [SerializeField]
        protected Text labelText = null;
        [SerializeField]
        protected Texture2D defaultTexture = null;
        [SerializeField]
        protected Button featureButton = null;
        [SerializeField]
        protected RayInputReaction featureButtonInputReaction = null;
        [SerializeField]
        protected Graphic featureButtonGraphic = null;
        [SerializeField]
        protected StreamerUIRawImage featureButtonImageStreamer = null;
        [SerializeField]
        protected BoxCollider featureButtonCollider = null;

        /// <summary>
        /// Width of the icon in UI units, stored by SetIconSizeValue and read by every SetIconSize
        /// call, including the one after an image finishes streaming.
        /// </summary>
        private float iconWidth = 0f;

        //Callback
        public event Action  interactiveConfirmedEvent;

        public enum InteractiveTriggerType
        {
            instant,
            gazeDelay
        }

        public enum LabelShowType
        {
            show,
            notShow,
            onHover
        }
        
        /// <summary>
        /// The button's onClick is the confirm path for the gazeDelay mode, because
        /// SetFeatureTrigger makes the button interactable only in that mode.
        /// </summary>
        void Awake()
        {
            featureButton.onClick.AddListener(OnInteractConfirmed);
        }

        void Start()
        {

        }

        #region prepare stage: set up values
        /// <summary>
        /// Assigning null to the event here is allowed because it is a field-like event declared in
        /// this class, and it drops every subscriber. A reused view therefore starts with no
        /// listeners from its previous owner.
        /// </summary>
        public void ResetValue()
        {
            SetLabelText(string.Empty);
           
            //trigger icon
            if (defaultTexture != null && featureButtonGraphic is RawImage)
            {
                (featureButtonGraphic as RawImage).texture = defaultTexture;
            }

            interactiveConfirmedEvent = null;
        }

        public void SetIconSizeValue(Vector2 newValue)
        {
            // Only the x component is used; the height comes later from the texture aspect in
            // SetIconSize.
            iconWidth = newValue.x;
            SetIconSize();
        }

        public void SetInteractable(bool interactable)
        {
            // Turning off the collider stops the ray from hitting the icon, while the label and
            // graphic stay visible.
            featureButtonCollider.enabled = interactable;
        }

        public void SetLabelColor(Color newColor)
        {
            labelText.color = newColor;
        }

        public void SetLabelText(string newText)
        {
            labelText.text = newText;
        }

        public void SetLabelShow(LabelShowType labelType)
        {
            switch (labelType)
            {
                case LabelShowType.show:

                    // The listeners are removed so that a view once set to onHover stops toggling
                    // the label before it is fixed on.
                    featureButtonInputReaction.onRayDownEvent.RemoveListener(EnableLabel);
                    featureButtonInputReaction.onRayInEvent.RemoveListener(EnableLabel);
                    featureButtonInputReaction.onRayUpEvent.RemoveListener(DisableLabel);
                    featureButtonInputReaction.onRayOutEvent.RemoveListener(DisableLabel);
                    EnableLabel();
                    break;
                case LabelShowType.notShow:

                    featureButtonInputReaction.onRayDownEvent.RemoveListener(EnableLabel);
                    featureButtonInputReaction.onRayInEvent.RemoveListener(EnableLabel);
                    featureButtonInputReaction.onRayUpEvent.RemoveListener(DisableLabel);
                    featureButtonInputReaction.onRayOutEvent.RemoveListener(DisableLabel);
                    DisableLabel();
                    break;
                case LabelShowType.onHover:

                    // The label starts hidden and is shown only while the ray is over the button
                    // or pressed on it.
                    DisableLabel();
                    if (featureButtonInputReaction != null)
                    {
                        // Each listener is removed before it is added again, because UnityEvent
                        // keeps duplicate listeners, and calling this twice would otherwise fire
                        // each handler twice.
                        featureButtonInputReaction.onRayDownEvent.RemoveListener(EnableLabel);
                        featureButtonInputReaction.onRayInEvent.RemoveListener(EnableLabel);
                        featureButtonInputReaction.onRayUpEvent.RemoveListener(DisableLabel);
                        featureButtonInputReaction.onRayOutEvent.RemoveListener(DisableLabel);
                        featureButtonInputReaction.onRayDownEvent.AddListener(EnableLabel);
                        featureButtonInputReaction.onRayInEvent.AddListener(EnableLabel);
                        featureButtonInputReaction.onRayUpEvent.AddListener(DisableLabel);
                        featureButtonInputReaction.onRayOutEvent.AddListener(DisableLabel);
                    }
                    break;
            }
        }

        public void SetFeatureTrigger(InteractiveTriggerType triggerType)
        {
            switch (triggerType)
            {
                case InteractiveTriggerType.instant:
                    // In instant mode the button itself does not click; confirmation fires as soon
                    // as the ray enters, through OnInteractConfirmed.
                    featureButton.interactable = false;
                    featureButtonInputReaction.gazeDelayClickConfirm = false;
                    // Removing first keeps exactly one copy of the listener when the mode is set
                    // repeatedly.
                    featureButtonInputReaction.onRayInEvent.RemoveListener(OnInteractConfirmed);
                    featureButtonInputReaction.onRayInEvent.AddListener(OnInteractConfirmed);
                    break;
                case InteractiveTriggerType.gazeDelay:
                    // In gaze-delay mode the ray-in listener is removed, so confirmation arrives
                    // only through the button's onClick registered in Awake.
                    featureButton.interactable = true;
                    featureButtonInputReaction.gazeDelayClickConfirm = true;
                    featureButtonInputReaction.onRayInEvent.RemoveListener(OnInteractConfirmed);
                    break;
                default:
                    featureButtonInputReaction.onRayInEvent.RemoveListener(OnInteractConfirmed);
                    break;
            }
        }

        //waitting for loading finish
        public void StreamImageFromUrl(string markerIconUrl, Action successCallback, Action<string> failCallback, MonoBehaviour context)
        {
            // SetContext is skipped for a null context, so the streamer is not given a null
            // context.
            if (context != null)
            {
                featureButtonImageStreamer.SetContext(context);
            }
            featureButtonImageStreamer.StartRetrieveImage(
                markerIconUrl,
                () => {
                    // The size is recomputed after loading because SetIconSize reads the aspect
                    // ratio from the texture that was just loaded.
                    SetIconSize();
                    if (successCallback != null) successCallback();
                },
                errorStr => {
                    if (failCallback != null) failCallback(errorStr);
                }
            );
        }
        #endregion


        #region play stage: interactive logic
        /// <summary>
        /// Shared handler for the onClick path and the ray-in path; it does nothing when no one has
        /// subscribed.
        /// </summary>
        void OnInteractConfirmed()
        {
            if (interactiveConfirmedEvent != null)
            {
                interactiveConfirmedEvent();
            }
        }

        void EnableLabel()
        {
            labelText.enabled = true;
        }

        void DisableLabel()
        {
            labelText.enabled = false;
        }
        #endregion

        #region content sizing
        /// <summary>
        /// The width is iconWidth. For a RawImage the height is width multiplied by texture height
        /// over width; otherwise the icon is square. For example, a width of 100 with a 200×100
        /// texture gives a ratio of 0.5, so the rect is 100×50 and the collider is sized from that
        /// same 100×50.
        /// </summary>
        void SetIconSize()
        {
            //check horizontal size
            float newWidth = iconWidth;
            var newSize = new Vector2(newWidth, newWidth);
            var buttonRect = featureButton.GetComponent<RectTransform>();
            if (buttonRect != null)
            {
                buttonRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
            }

            if (featureButtonGraphic is RawImage)
            {
                var ri = featureButtonGraphic as RawImage;
                var heightRatio = 1.0f * ri.texture.height / ri.texture.width;
                newSize.y = newWidth * heightRatio;
                buttonRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newWidth * heightRatio);
            }
            else
            {
                buttonRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newWidth);
            }

            if (featureButtonCollider != null)
            {
                // The collider follows the visual size so that ray hits match the drawn icon.
                featureButtonCollider.size = newSize.ToVector3();
            }
        }
        #endregion
    }
}
