/*
 * Screen-overlay container: it maps element keys to three prefabs and to anchored areas of the
 * overlay canvas, disables colliders on the elements it creates, and owns a single user-message
 * element. Keys are matched against CommandType names, plus the literal "LoadingCircle". An
 * unknown key gets no prefab, so CreateElement skips it; GetUIAreaContainer falls back to the
 * middle area with an error. The user-message element is created in Awake, and
 * GetUserMsgTextElement also creates it on demand if asked first.
 */
using UnityEngine;
using UnityEngine.UI;
using PanoramaVideoDemo.Model;
using System;

namespace PanoramaVideoDemo.UI.DynamicUI
{
    /// <summary>
    /// Container defines where a dynamic UI element goes by element's key
    /// </summary>
    public class DynamicUIContainerScreenOverlay : DynamicUIContainerBase
    {
        /// <summary>
        /// Assigned in the inspector; the simple command button prefab is shared by six different
        /// command keys.
        /// </summary>
        [Header("Dynamic UI Element Prefabs")]
        [SerializeField]
        private DynamicUIElementBase simpleCommandButtonPrefab;
        [SerializeField]
        private DynamicUIElementBase onScreenPlayPausePrefab;
        [SerializeField]
        private DynamicUIElementBase playerStallIndicatorPrefab;
        [SerializeField]
        private DynamicUIElementUserMessage userMessagePrefab;

        [Header("Canvas")]
        [SerializeField]
        private Canvas overlayCanvas;
        [SerializeField]
        private RectTransform areaTopLeftRT;
        [SerializeField]
        private RectTransform areaTopRightRT;
        [SerializeField]
        private RectTransform areaTopCenterRT;      
        [SerializeField]
        private RectTransform areaBottomLeftRT;
        [SerializeField]
        private RectTransform areaBottomCenterRT;
        [SerializeField]
        private RectTransform areaMiddleRT;
        [SerializeField]
        private RectTransform areaMiddleSmallRT;
        [SerializeField]
        private RectTransform userMessageArea;

        [Header("Debug")]
        [SerializeField]
        private Text debugText;

        /// <summary>
        /// One element reused for every user message; created once and kept for the container's
        /// lifetime.
        /// </summary>
        private DynamicUIElementUserMessage userMessageInstance;

        void Awake()
        {
            InstantiateUserMessage();
        }

        private void InstantiateUserMessage()
        {
            // The null check prevents a second instance when GetUserMsgTextElement already created
            // one before Awake.
            if(userMessageInstance == null)
            {
                userMessageInstance =
                    Instantiate(userMessagePrefab, userMessageArea, false);
            }

            // Text size is applied on every call, including when the instance already existed.
            userMessageInstance.SetTextSize(32);
        }

        //=================================
        // Interface Implementation

        protected override DynamicUIElementBase GetPrefab(string key)
        {
            // Manually bind each key to perfab

            if (key.Equals(CommandType.back.ToString())
            || key.Equals(CommandType.forward.ToString())
            || key.Equals(CommandType.previous.ToString())
            || key.Equals(CommandType.home.ToString())
            || key.Equals(CommandType.backToHubSelector.ToString())
            || key.Equals(CommandType.debugRefresh.ToString()))
            {
                return simpleCommandButtonPrefab;
            }
            else if (key.Equals(CommandType.playPause.ToString()))
            {
                return onScreenPlayPausePrefab;
            }
            else if(key.Equals("LoadingCircle"))
            {
                return playerStallIndicatorPrefab;
            }
            // Keys from the order list such as play, pause, audioVolume or clearWatchCount have no
            // prefab here, so they are not shown in the overlay.
            Debug.LogWarning("DynamicUIContainerScreenOverlay.GetPrefab(): key not recognized. key=" + key);
            return null;
        }

        protected override void ProcessNewElement(DynamicUIElementBase ele)
        {
            // Disabling the collider keeps overlay elements out of physics raycasts while leaving
            // the prefab unchanged.
            var coll = ele.GetComponent<Collider>();
            if (coll != null)
            {
                coll.enabled = false;
            }
        }

        /// <summary>
        /// Areas: back and previous go top-left, forward top-right, home and playPause top-center,
        /// backToHubSelector and debugRefresh bottom-left, LoadingCircle in the small middle area.
        /// </summary>
        protected override RectTransform GetUIAreaContainer(string key)
        {
            // Manually bind each key to area
            if (key.Equals(CommandType.back.ToString()) || key.Equals(CommandType.previous.ToString()))
            {
                return areaTopLeftRT;
            }
            else if (key.Equals(CommandType.forward.ToString()))
            {
                return areaTopRightRT;
            }
            else if (key.Equals(CommandType.home.ToString()) || key.Equals(CommandType.playPause.ToString()))
            {
                return areaTopCenterRT;
            }
            else if (key.Equals(CommandType.backToHubSelector.ToString()) || key.Equals(CommandType.debugRefresh.ToString()))
            {
                return areaBottomLeftRT;
            }
            else if(key.Equals("LoadingCircle"))
            {
                return areaMiddleSmallRT;
            }

            // Called from CreateElement only after GetPrefab has accepted the key, and every key
            // GetPrefab accepts is mapped above.
            Debug.LogError("DynamicUIContainerScreenOverlay.GetUIAreaContainer() element key unknown. key=" + key);
            return areaMiddleRT;
        }

        public override DynamicUIElementUserMessage GetUserMsgTextElement()
        {
            if (userMessageInstance == null)
            {
                // Covers a call that arrives before this container's Awake has run.
                InstantiateUserMessage();
            }
            return userMessageInstance;
        }

        protected override Text GetDebugTextComponent()
        {
            // May be unassigned, in which case SetDebugText in the base class does nothing.
            return debugText;
        }
    }
}
