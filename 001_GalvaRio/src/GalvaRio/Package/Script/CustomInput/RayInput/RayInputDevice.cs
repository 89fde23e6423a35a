/*
 * Turns a forward ray from this object's transform into pointer-style input for RayInputReaction
 * components. Each Update casts the ray and takes the first hit as the top reaction, which drives
 * the cursor's enter, stay and exit calls. It then diffs this frame's hit set against last frame's
 * to send RayIn or RayOut and to bind or unbind each reaction. A confirm reaches the top reaction
 * through the cursor's gaze-delay event, through a key reaction's "Confirm" down/up pair, or
 * through Fire1 or the left mouse button. Gaze-click protection holds back the gaze-delay timer
 * until the transform has turned a set total angle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GalvaRio;

namespace GalvaRio.CustomInput {
    public class RayInputDevice : InputDevice, IInputSource<RayInputReaction> {
        protected HashSet<RayInputReaction> bindedReactionSet;

        //Ray Cast
        [SerializeField]
        private float rayLength = 100;
        [SerializeField]
        private LayerMask includedLayers;
        [SerializeField]
        private RayCursorBase cursor;

        [Header("Gaze Delay Click")]
        [SerializeField]
        private bool enableGazeDelayClick = false;
        private bool gazeDelayClickable;
        /// <summary>
        /// Compared against an angle summed frame by frame in EnableGazeClick_Delay, not against
        /// the net change in direction.
        /// </summary>
        private const float GAZE_THREADSHOLD_DEGREE = 1;//1度寬度的不移動判定準則.用來判定gazedelayclick的啟動時間
        [SerializeField]
        private bool enableGazeClickProtection;

        [SerializeField]
        private bool enableExtraConfirmClick;

        //Debug
        [Header("Debug")]
        [SerializeField]
        private bool showDebugRay;

        //Status
        private RayInputReaction activeTopReaction;
        private Vector3 firstReactionPoint = Vector3.zero;
        /// <summary>
        /// Hits from the current frame's raycast; diffed against lastInputReaction, which keeps the
        /// previous frame's hits, to find entries and exits.
        /// </summary>
        private HashSet<RayInputReaction> activeInputReaction;
        private HashSet<RayInputReaction> lastInputReaction;
        private RayInputReaction firstReaction;

        /// <summary>
        /// True while the "Confirm" key is held; isGazeInputDown_TopSwitched records that the top
        /// reaction changed during that hold, so the release does not confirm the new target.
        /// </summary>
        bool isGazeInputDown = false;
        bool isGazeInputDown_TopSwitched = false;

        protected override void Awake() {
            base.Awake();

            activeInputReaction = new HashSet<RayInputReaction>();
            lastInputReaction = new HashSet<RayInputReaction>();
            bindedReactionSet = new HashSet<RayInputReaction>();

            // Removing before adding keeps GazeClickConfirm subscribed once even if it was already
            // attached.
            if (cursor != null) {
                cursor.gazeClickConfirmEvent -= GazeClickConfirm;
                cursor.gazeClickConfirmEvent += GazeClickConfirm;
            }
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Re-applying the inspector value resets gazeDelayClickable and restarts the
            // protection wait on every enable.
            SetEnableGazeClick(enableGazeDelayClick);
        }

        protected override void OnDisable() {
            base.OnDisable();

            ClearAllReaction();
        }

        /// <summary>
        /// Sends RayOut to every reaction hit last frame and unbinds it, so no reaction keeps
        /// counting this device's ray while it is disabled.
        /// </summary>
        protected override void ClearAllReaction() {
            //Clear Event
            ReleaseRayInputReaction(lastInputReaction);
            lastInputReaction.Clear();
            ClearTopReaction();

            this.ClearBindedReaction<RayInputReaction>();
        }

        /// <summary>
        /// Stops the cursor's gaze-delay timer when gaze delay is on and exits the cursor from the
        /// current top before forgetting it; Update_TopReaction runs the same steps on a top
        /// change.
        /// </summary>
        protected void ClearTopReaction() {
            if (activeTopReaction != null) {
                if (cursor != null) {
                    if (enableGazeDelayClick) {
                        cursor.StopGazeClickDelay();
                    }
                    cursor.CursorExit(activeTopReaction.gameObject);
                }
                activeTopReaction = null;
            }
        }

        private void ReleaseRayInputReaction(IEnumerable<RayInputReaction> reactions) {
            foreach (RayInputReaction reaction in reactions) {
                reaction.RayOut();
                UnbindReaction(reaction);
            }
        }

        /// <summary>
        /// Moves the GazeClickConfirm subscription from the old cursor to the new one; passing null
        /// only detaches the old cursor, and SetEnableCursor then returns at once.
        /// </summary>
        public void SetNewCursor(RayCursorBase newCursor) {
            //Check if the same
            if (cursor == newCursor) {
                return;
            }

            if (cursor != null) {
                cursor.gazeClickConfirmEvent -= GazeClickConfirm;
            }
            cursor = newCursor;
            if (cursor != null) {
                cursor.gazeClickConfirmEvent += GazeClickConfirm;
            }
            SetEnableCursor(true);
        }

        public void SetEnableCursor(bool shouldOn) {
            if (cursor == null) {
                return;
            }
            if (shouldOn) {
                cursor.EnableCursor();
            } else {
                cursor.DisableCursor();
            }
        }

        public void SetAutoHideCursor(bool shouldAutoHide) {
            if (cursor == null) {
                return;
            }
            cursor.SetCursorAutoHide(shouldAutoHide);
        }

        // * Binded Reaction Managing
        protected override HashSet<T> GetBindedReactionSet<T>() {
            // The as cast gives null for any T other than RayInputReaction, so the base helpers
            // only see the set when called with that type.
            return bindedReactionSet as HashSet<T>;
        }
        public void BindReaction(RayInputReaction reaction) {
            BindReactionBase(reaction);
        }

        public void UnbindReaction(RayInputReaction reaction) {
            UnbindReactionBase(reaction);
        }

        protected override void RefreshAllReaction() {
            this.RefreshBindedReaction<RayInputReaction>();
        }

        // * Main Detection Pipelil

        private void Update() {
            // Order matters: the raycast fills firstReaction and activeInputReaction, the top step
            // reads them, and the change step needs lastInputReaction to still hold the previous
            // frame before it is overwritten.
            Update_CastRay();
            Update_TopReaction();
            Update_ReactionChange();
            Update_ConfirmClickDetection();
        }
        private void Update_CastRay() {
            Ray ray = new Ray(transform.position, transform.forward);
            firstReaction = null;
            firstReactionPoint = Vector3.zero;

            InputUtility.GetRaycastResult(ray, rayLength, includedLayers,
                ref activeInputReaction, out firstReaction, out firstReactionPoint, showDebugRay);
        }

        private void Update_TopReaction() {
            // A change covers hit to miss, miss to hit and one target to another; the old top is
            // exited before the new one is entered.
            if (firstReaction != activeTopReaction) {    //Top Change
                if (activeTopReaction != null) {
                    if (cursor != null) {
                        if (enableGazeDelayClick) {
                            cursor.StopGazeClickDelay();
                        }
                        cursor.CursorExit(activeTopReaction.gameObject);
                    }
                    activeTopReaction = null;
                }
                if (firstReaction != null) {
                    activeTopReaction = firstReaction;
                    if (cursor != null) {
                        cursor.CursorEnter(firstReaction.gameObject, firstReactionPoint, firstReaction.gazeDelayClickConfirm);
                        // The gaze-delay timer starts only when a new top is entered, the feature
                        // is on, the protection wait has passed and the target opts in; a target
                        // with a custom time passes its own value, otherwise the cursor's default
                        // is used.
                        if (enableGazeDelayClick && gazeDelayClickable
                                && firstReaction.gazeDelayClickConfirm) {
                            if (firstReaction.gazeDelayClickConfirmUseCustomTime) {
                                cursor.StartGazeClickDelay(firstReaction.gazeDelayClickConfirmCustomTimeMS);
                            } else {
                                cursor.StartGazeClickDelay();
                            }
                        }
                    }
                }
                // If the top changes while Confirm is held, the later release must not confirm
                // whatever is now under the ray.
                if (isGazeInputDown) {
                    isGazeInputDown_TopSwitched = true;
                }
            } else {               //Top Same
                // Same top on both frames, including no hit on both: the cursor receives the fresh
                // hit point every frame.
                if (cursor != null && activeTopReaction != null) {
                    cursor.CursorStay(activeTopReaction.gameObject, firstReactionPoint, activeTopReaction.gazeDelayClickConfirm);
                }
            }
        }

        private void Update_ReactionChange() {
            if (activeInputReaction.Count > 0) {
                // Example: last frame {A, B}, this frame {B, C}; C gets RayIn and is bound, A gets
                // RayOut and is unbound, B is left alone.
                HashSet<RayInputReaction> gazeEntryReactionSet = new HashSet<RayInputReaction>(activeInputReaction);
                gazeEntryReactionSet.ExceptWith(lastInputReaction);
                foreach (RayInputReaction reaction in gazeEntryReactionSet) {
                    reaction.RayIn();
                    BindReaction(reaction);
                }

                HashSet<RayInputReaction> gazeExitReactionSet = new HashSet<RayInputReaction>(lastInputReaction);
                gazeExitReactionSet.ExceptWith(activeInputReaction);
                foreach (RayInputReaction reaction in gazeExitReactionSet) {
                    reaction.RayOut();
                    UnbindReaction(reaction);
                }
            } else {
                //Lost Gaze
                ReleaseRayInputReaction(lastInputReaction);
                ClearTopReaction();
            }

            //Clear prev status
            lastInputReaction.Clear();
            // lastInputReaction keeps its own copy of this frame's hits for the next diff rather
            // than sharing the set that is passed by ref to the raycast.
            lastInputReaction.UnionWith(activeInputReaction);
        }

        private void Update_ConfirmClickDetection() {
            // The default buttons confirm only when both the extra confirm option and gaze delay
            // click are on; a release triggers it, and the else-if gives at most one confirm per
            // frame.
            if (!enableExtraConfirmClick || !enableGazeDelayClick) {
                return;
            }
            if (Input.GetButtonUp("Fire1")) {
                GazeClickConfirm();
            }else if (Input.GetMouseButtonUp(0)) {
                GazeClickConfirm();
            }
        }

        

        // * Extra features
        public void SetEnableGazeClick(bool shouldEnable) {
            enableGazeDelayClick = shouldEnable;

            // Always resets to false first, which also stops any pending protection coroutine, so
            // enabling again restarts the wait.
            SetGazeClickable(false);
            if (shouldEnable) {
                SetGazeClickable(shouldEnable);
            }
        }

        public void SetEnableGazeClickDefaultConfirmButton(bool shouldEnable) {
            enableExtraConfirmClick = shouldEnable;
        }

        public void SetConfirmButtonClick(KeyInputReaction keyInputReact) {
            // Subscribes GazeInputDownUp to the key reaction's "Confirm" action;
            // RemoveConfirmButtonClick with the same reaction undoes it.
            keyInputReact.AddKeyDownUpEvent("Confirm", GazeInputDownUp);
        }
        public void RemoveConfirmButtonClick(KeyInputReaction keyInputReact) {
            keyInputReact.RemoveKeyDownUpEvent("Confirm", GazeInputDownUp);
        }
        private void SetGazeClickable(bool isOn) {
            // StopAllCoroutines ends every coroutine on this component, including an earlier
            // EnableGazeClick_Delay, so only one wait runs at a time.
            StopAllCoroutines();
            if (isOn&&enableGazeClickProtection) {
                StartCoroutine(EnableGazeClick_Delay());
            } else {
                gazeDelayClickable = isOn;
            }
        }
        /// <summary>
        /// Adds the angle between consecutive forward directions until the sum reaches the
        /// threshold; turns of 0.4, 0.4 and 0.3 degrees over three frames sum to 1.1 and unlock
        /// clicks, and turning back and forth counts too, since only magnitudes are added.
        /// </summary>
        IEnumerator EnableGazeClick_Delay() {
            float deltaAngle = 0;
            Vector3 lastDir = transform.forward;
            do {
                yield return null;
                deltaAngle += Vector3.Angle(lastDir, transform.forward);
                lastDir = transform.forward;
            } while (deltaAngle < GAZE_THREADSHOLD_DEGREE);
            gazeDelayClickable = true;
        }

        
        /// <summary>
        /// Mirrors the key to the cursor's down/up calls; on release it confirms the top reaction
        /// unless the top switched during the hold, in which case it only clears the flag for the
        /// next press.
        /// </summary>
        private void GazeInputDownUp(bool isDown) {
            if (cursor != null) {
                if (isDown) {
                    cursor.CursorDown();
                } else {
                    cursor.CursorUp();
                }
            }

            isGazeInputDown = isDown;
            if (!isDown) {
                if (!isGazeInputDown_TopSwitched) {
                    GazeClickConfirm();
                } else {
                    isGazeInputDown_TopSwitched = false;
                }
            }
        }
        /// <summary>
        /// Shared by the cursor's gaze-delay event, the key release and the default buttons; with
        /// no top reaction it does nothing.
        /// </summary>
        private void GazeClickConfirm() {
            if (activeTopReaction != null) {
                activeTopReaction.Confirm();
                // isActiveAndEnabled is checked because SetGazeClickable may call StartCoroutine,
                // which Unity rejects on an inactive object.
                if (enableGazeDelayClick && isActiveAndEnabled) {
                    if (cursor != null) {
                        cursor.CursorExit(activeTopReaction.gameObject);
                    }
                    if (enableGazeClickProtection) {
                        // False then true stops the running wait and begins a new one, so after
                        // each confirm the click stays disarmed until the transform turns again.
                        SetGazeClickable(false);
                        SetGazeClickable(true);
                    }
                }
            }
        }

        //Debug Utility
        public string GetStatusInfo() {
            // Used by Debug_Print, which is reachable from the component's inspector context menu.
            if (activeTopReaction != null) {
                return "activeTopReaction= " + activeTopReaction.gameObject.name;
            } else {
                return "activeTopReaction= null";
            }
        }
        [ContextMenu("Debug_PrintStatus")]
        private void Debug_Print() {
            Debug.LogWarning(GetStatusInfo());
        }
    }
}
