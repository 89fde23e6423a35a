/*
 * Maps Unity KeyCodes to action names. Every frame it polls each mapped key and calls the matching
 * callbacks, with the action name, on every bound KeyInputReaction. Awake creates the reaction set
 * and the key map, so AddKeyActionDict and BindReaction work only after Awake has run. Binding
 * goes through the base class helpers, which find the set through GetBindedReactionSet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput {
    // Turns the states of the mapped keys into KeyDown/KeyHold/KeyUp/KeyClick(action) on the bound reactions.
    public class KeyInputDevice : InputDevice, IInputSource<KeyInputReaction> {
        protected HashSet<KeyInputReaction> bindedReactionSet;
        private Dictionary<KeyCode, string> keyActionDict;

        protected override void Awake() {
            base.Awake();
            bindedReactionSet = new HashSet<KeyInputReaction>();
            keyActionDict = new Dictionary<KeyCode, string>();
        }

        // keyToAction: KeyCode name -> action name.
        public void AddKeyActionDict(Dictionary<string, string> keyToAction) {
            foreach (KeyValuePair<string, string> pair in keyToAction) {
                KeyCode key;
                if (Enum.TryParse(pair.Key, out key)) {
                    // A later entry for the same key replaces the earlier action, so a key
                    // triggers at most one action.
                    keyActionDict[key] = pair.Value;
                } else {
                    // Names that aren't KeyCode members are logged and skipped, and the rest of
                    // the dictionary is still applied.
                    Debug.LogError("KeyInputDevice.AddKeyActionDict() unknown key name: " + pair.Key);
                }
            }
        }

        public void BindReaction(KeyInputReaction reaction) {
            BindReactionBase(reaction);
        }

        protected override HashSet<T> GetBindedReactionSet<T>() {
            // The cast yields null for any T other than KeyInputReaction, which makes the base
            // helpers no-ops for it.
            return bindedReactionSet as HashSet<T>;
        }

        protected override void ClearAllReaction() {
            ClearBindedReaction<KeyInputReaction>();
        }

        protected override void RefreshAllReaction() {
            RefreshBindedReaction<KeyInputReaction>();
        }

        private void Update() {
            foreach (KeyValuePair<KeyCode, string> pair in keyActionDict) {
                bool down = Input.GetKeyDown(pair.Key), hold = Input.GetKey(pair.Key), up = Input.GetKeyUp(pair.Key);
                // Keys that are idle this frame skip the reaction loop.
                if (!down && !hold && !up) {
                    continue;
                }
                // Iterates a copy, so a callback may bind or unbind reactions without changing the
                // set being enumerated.
                foreach (KeyInputReaction reaction in new List<KeyInputReaction>(bindedReactionSet)) {
                    // Destroyed reactions stay in the set until the next OnEnable prune, so they
                    // are skipped here.
                    if (reaction == null) {
                        continue;
                    }
                    // On the press frame GetKeyDown and GetKey are both true, so a reaction gets
                    // KeyDown and then KeyHold in the same frame.
                    if (down) {
                        reaction.KeyDown(pair.Value);
                    }
                    if (hold) {
                        reaction.KeyHold(pair.Value);
                    }
                    // Every release counts as a click, right after KeyUp, with no check on how
                    // long the key was held.
                    if (up) {
                        reaction.KeyUp(pair.Value);
                        reaction.KeyClick(pair.Value);
                    }
                }
            }
        }
    }
}
