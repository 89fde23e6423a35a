/*
 * Builds the scene's dynamic UI in two containers, a screen overlay and a VR one, switches which
 * of them is active when stereo mode changes, and shows queued app-to-user messages one at a time
 * in both. Callers fill the element dictionary with AddUIElement or SetUIElements and then call
 * InitializeElements, which hands the same dictionary to both containers. SwitchUIOpen runs the
 * open or close animation, drains the message queue held by DataContainer, and keeps a
 * subscription to its change event only while the UI is open. The static instance and the lock
 * counter are shared with static callers elsewhere and are reset in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UI.DynamicUI;
using PanoramaVideoDemo.Service;

namespace PanoramaVideoDemo.UI
{
    public class DynamicSceneUIManager : MonoBehaviour, IStereoModeChangedListener
    {
        /// <summary>
        /// Seconds a message stays fully shown after its show animations finish and before they
        /// start hiding.
        /// </summary>
        private const float USER_TEXT_SHOW_TIME = 10f;

        /// <summary>
        /// Set in Awake, so the last manager to wake wins; static helpers such as SetDebugText do
        /// nothing while it is null.
        /// </summary>
        static private DynamicSceneUIManager instance;

        [SerializeField]
        private DynamicUIContainerBase overlayContainer;
        [SerializeField]
        private DynamicUIContainerBase vrContainer;

        /// <summary>
        /// Reference count of outstanding lock requests; Awake resets it so a freshly loaded
        /// manager starts unlocked.
        /// </summary>
        private static int lockCenterActionCount = 0;
        /// <summary>
        /// True while at least one lock request is outstanding: two lock calls followed by one
        /// unlock leave the count at 1, still locked.
        /// </summary>
        static public bool lockCenterAction 
        { 
            get
            {
                return lockCenterActionCount > 0;
            }
        }

        /// <summary>
        /// Optional component on the same object; SwitchUIOpen skips the animation when it is
        /// absent.
        /// </summary>
        private GalvaRio.ExComponent.SimpleSwitchAnimationBase uiSwitchAnim;

        /// <summary>
        /// Maps each element key to its parameter object; both containers receive this same
        /// dictionary.
        /// </summary>
        private Dictionary<string, object> dynamicUIEleDict;

        //===============================
        // Life Cycle

        void Awake()
        {
            instance = this;
            lockCenterActionCount = 0;

            dynamicUIEleDict = new Dictionary<string, object>();
            uiSwitchAnim = GetComponent<GalvaRio.ExComponent.SimpleSwitchAnimationBase>();

            // Registers for OnStereoModeChanged, which activates one container and deactivates the
            // other.
            VRSystemService.AddStereoModeChangeListener(this);
        }

        public void AddUIElement(string key, object parameter)
        {
            // Dictionary.Add throws on a duplicate key, so adding the same key twice fails;
            // SetUIElements clears first to replace the whole set.
            dynamicUIEleDict.Add(key, parameter);
        }

        public void SetUIElements(Dictionary<string, object> newEleDicts)
        {
            dynamicUIEleDict.Clear();
            foreach(var pair in newEleDicts)
            {
                AddUIElement(pair.Key, pair.Value);
            }
        }

        static public void RequestLockCenterAction(bool shouldLock)
        {
            if(shouldLock)
            {
                lockCenterActionCount++;
            }
            else
            {
                // Clamped at zero so surplus unlocks cannot push the count negative, which would
                // make later lock requests have no effect.
                lockCenterActionCount = Mathf.Max(0, lockCenterActionCount - 1);
            }
        }
 
        void Start()
        {
        }

        private void OnDestroy()
        {
            // Removes the handler that SwitchUIOpen(true) may have added, so the data event no
            // longer calls into this destroyed manager.
            DataContainer.instance.appToUserMessageChangedEvent -= StartRevealUserMessage;
        }

        public void InitializeElements()
        {
            Debug.Log("DynamicSceneUIManager.InitializeElements(): ready to initiate dynamic ui elements, count=" + dynamicUIEleDict.Count + "\r\n"
                + GalvaRio.MethodExtend.EnumerableToString(dynamicUIEleDict.Keys));

            // Each container sorts the keys and skips any key its GetPrefab returns null for, so
            // one dictionary can serve both layouts.
            overlayContainer.InitializeElements(dynamicUIEleDict);
            vrContainer.InitializeElements(dynamicUIEleDict);
        }

        //==============================
        // IStereoModeChangedListener

        public void OnStereoModeChanged(bool enable)
        {
            // Exactly one container is active: the overlay in mono mode, the VR container in
            // stereo mode.
            overlayContainer.gameObject.SetActive(!enable);
            vrContainer.gameObject.SetActive(enable);
        }

        //==============================
        // Other Methods

        public void SwitchUIOpen(bool isOpen)
        {
            if(uiSwitchAnim != null)
            {
                uiSwitchAnim.Switch(isOpen, false);
            }

            // Shows any messages already queued, whether opening or closing.
            StartRevealUserMessage();

            // Removing the handler before adding it keeps at most one subscription no matter how
            // often this runs; closing leaves none.
            DataContainer.instance.appToUserMessageChangedEvent -= StartRevealUserMessage;
            if(isOpen)
            {
                DataContainer.instance.appToUserMessageChangedEvent += StartRevealUserMessage;
            }
        }

        static public void SetDebugText(List<string> debugText)
        {
            if(instance != null)
            {
                instance.overlayContainer.SetDebugText(debugText);
                instance.vrContainer.SetDebugText(debugText);
            }
        }

        private Coroutine userMsgShowingCoroutine;
        public void StartRevealUserMessage()
        {
            // Stopping the old run first keeps two coroutines from dequeuing messages and
            // animating the same text elements together.
            if(userMsgShowingCoroutine != null)
            {
                StopCoroutine(userMsgShowingCoroutine);
                userMsgShowingCoroutine = null;
            }
            userMsgShowingCoroutine = StartCoroutine(RevealUserMessage());
        }

        private IEnumerator RevealUserMessage()
        {
            // Each message is shown in both containers: show animation, a hold of
            // USER_TEXT_SHOW_TIME seconds, then hide animation, before the next is dequeued.
            while (DataContainer.instance.appToUserMessage.Count > 0)
            {
                string nextMsg = DataContainer.instance.appToUserMessage.Dequeue();

                overlayContainer.GetUserMsgTextElement().SetCoroutineContext(this);
                overlayContainer.GetUserMsgTextElement().SetText(nextMsg);
                overlayContainer.GetUserMsgTextElement().SetTextShow(true);

                vrContainer.GetUserMsgTextElement().SetCoroutineContext(this);
                vrContainer.GetUserMsgTextElement().SetText(nextMsg);
                vrContainer.GetUserMsgTextElement().SetTextShow(true);

                // The hold starts only once both show animations have finished, so each message is
                // fully visible for the whole 10 seconds.
                yield return new WaitUntil(() => { return !overlayContainer.GetUserMsgTextElement().IsDoingAnim(); });
                yield return new WaitUntil(() => { return !vrContainer.GetUserMsgTextElement().IsDoingAnim(); });
                yield return new WaitForSeconds(USER_TEXT_SHOW_TIME);

                overlayContainer.GetUserMsgTextElement().SetTextShow(false);
                vrContainer.GetUserMsgTextElement().SetTextShow(false);

                // Waiting for both hide animations keeps the next message from appearing while the
                // previous one is still leaving.
                yield return new WaitUntil(() => { return !overlayContainer.GetUserMsgTextElement().IsDoingAnim(); });
                yield return new WaitUntil(() => { return !vrContainer.GetUserMsgTextElement().IsDoingAnim(); });
            }

            // Once the queue is empty, both text elements are cleared and hidden without an
            // animated transition.
            overlayContainer.GetUserMsgTextElement().SetText(string.Empty);
            vrContainer.GetUserMsgTextElement().SetText(string.Empty);

            overlayContainer.GetUserMsgTextElement().SetTextDirectHide();
            vrContainer.GetUserMsgTextElement().SetTextDirectHide();

            // Lets StartRevealUserMessage see that no run is active.
            userMsgShowingCoroutine = null;
        }

        /// <summary>
        /// A default KeyValuePair has a null Value, so the first getter call builds the model and
        /// later calls return the same cached instance.
        /// </summary>
        static private KeyValuePair<string, object> debugModel;

        /// <summary>
        /// The key is the command name, the same string the containers match to pick a prefab and
        /// an area.
        /// </summary>
        public static KeyValuePair<string, object> GetDebugButtonModel()
        {
            if (debugModel.Value == null)
            {
                debugModel = new KeyValuePair<string, object>(
                    CommandType.debugRefresh.ToString(),
                    new SceneCommandModel(CommandType.debugRefresh));
            }
            return debugModel;
        }

        static private KeyValuePair<string, object> returnToLibraryModel;
        /// <summary>
        /// Same lazy caching as GetDebugButtonModel, for the back-to-hub command.
        /// </summary>
        public static KeyValuePair<string, object> GetReturnToLibraryButtonModel()
        {
            if (returnToLibraryModel.Value == null)
            {
                returnToLibraryModel = new KeyValuePair<string, object>(
                    CommandType.backToHubSelector.ToString(),
                    new SceneCommandModel(CommandType.backToHubSelector));
            }
            return returnToLibraryModel;
        }
    }
}
