/*
 * Routes named key actions to UnityEvent listeners for four phases: down, up, click and hold.
 * Awake pairs the inspector lists by index into the click and hold dictionaries. The Add and
 * Remove methods change listeners per action at runtime. An input source found by AutoBind drives
 * the KeyDown, KeyUp, KeyClick and KeyHold calls. The dictionaries exist only after Awake, so
 * handlers can only be added from then on.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace GalvaRio.CustomInput {
    public class KeyInputReaction : InputReaction {
        [SerializeField]
        protected List<string> keyActionList;
        [SerializeField]
        protected List<UnityEvent> keyClickEventList;
        [SerializeField]
        protected List<UnityEvent> keyHoldEventList;
        /// <summary>
        /// Starts empty in Awake and gains entries only through AddKeyDownUpEvent; its listeners
        /// receive true on key down and false on key up.
        /// </summary>
        protected Dictionary<string, KeyUpDownEvent> inputDownUpTriggerReactionDict;
        protected Dictionary<string, UnityEvent> inputClickReactionDict;
        protected Dictionary<string, UnityEvent> inputHoldReactionDict;

        public class KeyUpDownEvent : UnityEvent<bool> {

        }

        protected override void Awake() {
            base.Awake();

            // Lists left unset become empty, so the loops below run zero times instead of
            // throwing.
            if (keyActionList == null) {
                keyActionList = new List<string>();
            }
            if (keyClickEventList == null) {
                keyClickEventList = new List<UnityEvent>();
            }
            if (keyHoldEventList == null) {
                keyHoldEventList = new List<UnityEvent>();
            }

            // A count mismatch is only logged, and the loops below still pair by index. For
            // example, actions [Jump, Fire] with one click event A give Jump→A and Fire→a new
            // empty event, and any events past the action count are dropped.
            if (keyActionList.Count != keyClickEventList.Count
                || keyActionList.Count != keyHoldEventList.Count) {
                Debug.LogError("KeyInputReaction.Awake(): list count are not the same. Check the settings.");
            }

            //Construct Dictionary
            inputDownUpTriggerReactionDict = new Dictionary<string, KeyUpDownEvent>();
            inputClickReactionDict = new Dictionary<string, UnityEvent>();
            // Dictionary.Add throws ArgumentException on a repeated action name, so names in
            // keyActionList must be unique.
            for (int i = 0; i < keyActionList.Count; i++) {
                if (keyClickEventList.Count > i) {
                    inputClickReactionDict.Add(keyActionList[i], keyClickEventList[i]);
                } else {
                    inputClickReactionDict.Add(keyActionList[i], new UnityEvent());
                }
            }

            inputHoldReactionDict = new Dictionary<string, UnityEvent>();
            for (int i = 0; i < keyActionList.Count; i++) {
                if (keyHoldEventList.Count > i) {
                    inputHoldReactionDict.Add(keyActionList[i], keyHoldEventList[i]);
                } else {
                    inputHoldReactionDict.Add(keyActionList[i], new UnityEvent());
                }
            }
        }

        //Add/Remove Handler, use these handler to handle different action() event by yourself.
        public void AddClickEvent(string actionName, UnityAction clickEvent) {
            // Creates the event on first use, so listeners can be attached to actions not listed
            // in the inspector.
            if (!inputClickReactionDict.ContainsKey(actionName)) {
                inputClickReactionDict[actionName] = new UnityEvent();
            }
            inputClickReactionDict[actionName].AddListener(clickEvent);
        }

        public void AddKeyDownUpEvent(string actionName, UnityAction<bool> downUpEvent) {
            if (!inputDownUpTriggerReactionDict.ContainsKey(actionName)) {
                inputDownUpTriggerReactionDict[actionName] = new KeyUpDownEvent();
            }
            inputDownUpTriggerReactionDict[actionName].AddListener(downUpEvent);
        }

        public void AddKeyHoldEvent(string actionName, UnityAction holdEvent) {
            if (!inputHoldReactionDict.ContainsKey(actionName)) {
                inputHoldReactionDict[actionName] = new UnityEvent();
            }
            inputHoldReactionDict[actionName].AddListener(holdEvent);
        }

        public void RemoveClickEvent(string actionName, UnityAction clickEvent) {
            // Indexes directly, so the action must already have an entry from Awake or an Add
            // call, otherwise KeyNotFoundException is thrown.
            inputClickReactionDict[actionName].RemoveListener(clickEvent);
        }

        public void RemoveKeyDownUpEvent(string actionName, UnityAction<bool> downUpEvent) {
            inputDownUpTriggerReactionDict[actionName].RemoveListener(downUpEvent);

        }
        public void RemoveKeyHoldEvent(string actionName, UnityAction holdEvent) {
            inputHoldReactionDict[actionName].RemoveListener(holdEvent);
        }

        protected override void AutoBind(GameObject inputSource) {
            base.AutoBind(inputSource);
            // Registers this component with the source's matching IInputSource so the source can
            // call the key methods below.
            inputSource.GetComponent<IInputSource<KeyInputReaction>>().BindReaction(this);
        }

        //! Implement IInputReaction

        public void KeyDown(string actionName) {
            // Actions without an entry are ignored, and entries holding a null event are skipped,
            // so the source can report any action name.
            if (inputDownUpTriggerReactionDict.ContainsKey(actionName)
                && inputDownUpTriggerReactionDict[actionName] != null) {
                inputDownUpTriggerReactionDict[actionName].Invoke(true);
            }
        }

        public void KeyUp(string actionName) {
            if (inputDownUpTriggerReactionDict.ContainsKey(actionName)
                && inputDownUpTriggerReactionDict[actionName] != null) {
                inputDownUpTriggerReactionDict[actionName].Invoke(false);
            }
        }

        public void KeyClick(string actionName) {
            if (inputClickReactionDict.ContainsKey(actionName)
                && inputClickReactionDict[actionName] != null) {
                inputClickReactionDict[actionName].Invoke();
            }
        }

        public void KeyHold(string actionName) {
            if (inputHoldReactionDict.ContainsKey(actionName)
                && inputHoldReactionDict[actionName] != null) {
                inputHoldReactionDict[actionName].Invoke();
            }
        }
    }
}
