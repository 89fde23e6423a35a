/*
 * Keeps, for a MonoBehaviour device, sets of bound reactions per reaction type, and declares the
 * InputStatus values. Subclasses supply the set for each type through GetBindedReactionSet, and
 * the generic helpers add to it, remove from it, clear it or prune it. OnEnable prunes destroyed
 * reactions through RefreshAllReaction each time the component is enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.CustomInput {
    public enum InputStatus {
        empty,
        down,
        up,
        hold
    }

    // Base of the input devices: bookkeeping of the reactions bound to the device.
    public abstract class InputDevice : MonoBehaviour {

        protected virtual void Awake() {
        }

        /// <summary>
        /// Unity calls this after Awake, so a set a subclass creates in its Awake is ready to
        /// prune.
        /// </summary>
        protected virtual void OnEnable() {
            RefreshAllReaction();
        }

        protected virtual void OnDisable() {
        }

        protected abstract void ClearAllReaction();
        protected abstract void RefreshAllReaction();
        /// <summary>
        /// Returns the set holding reactions of type T, or null when the device keeps none for T;
        /// each helper below then does nothing.
        /// </summary>
        protected abstract HashSet<T> GetBindedReactionSet<T>() where T : InputReaction;

        protected void BindReactionBase<T>(T reaction) where T : InputReaction {
            HashSet<T> set = GetBindedReactionSet<T>();
            // A null reaction is ignored, and binding the same reaction twice leaves one entry.
            if (set != null && reaction != null) {
                set.Add(reaction);
            }
        }

        protected void UnbindReactionBase<T>(T reaction) where T : InputReaction {
            HashSet<T> set = GetBindedReactionSet<T>();
            if (set != null) {
                set.Remove(reaction);
            }
        }

        protected void ClearBindedReaction<T>() where T : InputReaction {
            HashSet<T> set = GetBindedReactionSet<T>();
            if (set != null) {
                set.Clear();
            }
        }

        // Drops the reactions destroyed since they were bound.
        protected void RefreshBindedReaction<T>() where T : InputReaction {
            HashSet<T> set = GetBindedReactionSet<T>();
            if (set != null) {
                // Unity's overloaded equality makes a destroyed reaction compare equal to null,
                // although its reference is still in the set.
                set.RemoveWhere(reaction => reaction == null);
            }
        }
    }
}
