/*
 * Supplies the VR layout for dynamic UI. Key strings are matched against CommandType names, plus
 * the literal "LoadingCircle", to pick both a prefab and the RectTransform area it goes in.
 * Command buttons go to the bottom bar, and the stall indicator goes to the lower-right corner of
 * the visual area. The container also owns one user-message element, created in Awake under
 * userMessageArea and rebuilt on demand by GetUserMsgTextElement.
 */
using UnityEngine;
using UnityEngine.UI;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.UI.DynamicUI {
    public class DynamicUIContainerVR : DynamicUIContainerBase {

        [Header("Dynamic UI Element Prefabs")]
        [SerializeField]
        DynamicUIElementBase simpleCommandButtonPrefab;
        [SerializeField]
        DynamicUIElementBase playPauseButtonPrefab;
        [SerializeField]
        DynamicUIElementBase playerStallIndicatorPrefab;
        [SerializeField]
        DynamicUIElementUserMessage userMessagePrefab;

        [Header("canvases")]
        [SerializeField]
        Canvas visualAreaCanvas;
        [SerializeField]
        Canvas bottomBarCanvas;
        [SerializeField]
        Canvas topBarCanvas;

        [SerializeField]
        RectTransform visualAreaBottomRightCornerRT;
        [SerializeField]
        RectTransform bottomBarRT;
        [SerializeField]
        RectTransform topBarRT;
        [SerializeField]
        RectTransform userMessageArea;


        [Header("Debug")]
        [SerializeField]
        Text debugText;

        DynamicUIElementUserMessage userMessageInstance;

        void Awake() {
            InstantiateUserMessage();
        }

        /// <summary>
        /// Instantiates only when no element exists, and does not keep world position, so the
        /// element takes the area's local layout. The font size of 32 is applied on every call,
        /// even when the instance already existed.
        /// </summary>
        void InstantiateUserMessage() {
            if (userMessageInstance == null) {
                userMessageInstance = Instantiate(userMessagePrefab, userMessageArea, false);
            }
            userMessageInstance.SetTextSize(32);
        }

        /// <summary>
        /// Matching is exact and case-sensitive against the enum names, so the key "playPause"
        /// picks playPauseButtonPrefab. An unknown key logs a warning and yields null, and a null
        /// key throws at the first Equals.
        /// </summary>
        protected override DynamicUIElementBase GetPrefab(string key) {

            if (key.Equals(CommandType.back.ToString()) || key.Equals(CommandType.forward.ToString()) || key.Equals(CommandType.previous.ToString()) || key.Equals(CommandType.home.ToString())
                || key.Equals(CommandType.backToHubSelector.ToString()) || key.Equals(CommandType.debugRefresh.ToString())) {
                return simpleCommandButtonPrefab;
            } else if (key.Equals(CommandType.playPause.ToString())) {
                return playPauseButtonPrefab;
            } else if (key.Equals("LoadingCircle")) {
                return playerStallIndicatorPrefab;
            } else {
                Debug.LogWarning("DynamicUIContainerVR.GetPrefab(): key not recognized. key=" + key);
            }

            return null;
        }


        /// <summary>
        /// Unlike GetPrefab, an unknown key is logged as an error and still falls back to the
        /// bottom bar.
        /// </summary>
        protected override RectTransform GetUIAreaContainer(string key) {
            if (key.Equals(CommandType.back.ToString()) || key.Equals(CommandType.previous.ToString()) || key.Equals(CommandType.home.ToString()) || key.Equals(CommandType.backToHubSelector.ToString())
                || key.Equals(CommandType.debugRefresh.ToString()) || key.Equals(CommandType.forward.ToString()) || key.Equals(CommandType.playPause.ToString())) {
                return bottomBarRT;
            } else if (key.Equals("LoadingCircle")) {
                return visualAreaBottomRightCornerRT;
            }

            Debug.LogError("DynamicUIContainerVR.GetUIAreaContainer() element key unknown. key=" + key);
            return bottomBarRT;
        }

        /// <summary>
        /// A destroyed Unity object compares equal to null, so an element destroyed elsewhere is
        /// rebuilt here rather than returned dead.
        /// </summary>
        public override DynamicUIElementUserMessage GetUserMsgTextElement() {
            if (userMessageInstance == null) {
                InstantiateUserMessage();
            }
            return userMessageInstance;
        }

        protected override Text GetDebugTextComponent() {
            return debugText;
        }
    }
}
