/*
 * Keeps one canvas alive across scene loads and hosts a stack of dialogs, where only the top
 * dialog is visible. Awake keeps the first instance and destroys later duplicates.
 * ShowSimpleDialog hides the current top dialog, drops it if it shows the same text, and pushes
 * the new one. Update pops a top dialog once it has been destroyed and reveals the one beneath,
 * and every active scene change destroys all of them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace PanoramaVideoDemo.UI
{
    public class PersistantCanvas : MonoBehaviour
    {
        static public PersistantCanvas instance { get; private set; }

        [SerializeField]
        private RectTransform staticParent;
        [SerializeField]
        private SimpleDialog dialogPrefab;

        /// <summary>
        /// The top entry is the visible dialog; entries become Unity-null once destroyed elsewhere,
        /// and Update removes them.
        /// </summary>
        private Stack<DialogBase> createdDialogStack;

        //=====================
        // Life Cycle Methods
        void Awake()
        {
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                // Returning here keeps the duplicate from creating a stack or subscribing to scene
                // changes.
                Destroy(gameObject);
                return;
            }

            createdDialogStack = new Stack<DialogBase>();

            // On every active-scene change all stacked dialogs are destroyed, so none carry over
            // to the new scene.
            SceneManager.activeSceneChanged += (x, y) => { DestroyAllDialog(); };
        }

        //========================
        // Public Methods

        static public RectTransform GetStaticParent()
        {
            if (instance == null)
            {
                return null;
            }
            return instance.staticParent;
        }

        static public SimpleDialog ShowSimpleDialog(string content, bool isTrueFalse,
            Action<bool> responseAction, string okButtonText = null,
            string cancelButtonText = null)
        {
            if (instance != null)
            {
                if (instance.createdDialogStack.Count > 0)
                {
                    var head = instance.createdDialogStack.Peek();
                    head.SetHide(true);

                    // A top dialog with identical text is destroyed and popped, so repeating a
                    // message replaces it instead of stacking a copy; otherwise the old dialog
                    // stays hidden underneath.
                    if (head is SimpleDialog && ((SimpleDialog)head).GetText().Equals(content))
                    {
                        Destroy(instance.createdDialogStack.Pop().gameObject);
                    }
                }

                var dialog = instance.dialogPrefab.CreateDialog(
                    content,
                    isTrueFalse,
                    okButtonText,
                    cancelButtonText,
                    responseAction,
                    instance.staticParent);
                PushNewDialog(dialog);

                return dialog;
            }
            else
            {
                // Without a canvas no dialog is shown, and the response is invoked at once with
                // true; callers then receive null.
                Debug.LogWarning("PersistantCanvas.ShowSimpleDialog(): instance doesn't exist, true action will be performed.");
                if (responseAction != null)
                {
                    responseAction(true);
                }

                return null;
            }
        }

        static public void PushNewDialog(DialogBase newDialog)
        {
            if (instance != null && newDialog != null)
            {
                // Also accepts dialogs created elsewhere, so they take part in the same
                // hide-and-reveal order.
                instance.createdDialogStack.Push(newDialog);
            }
        }

        void Update()
        {
            if (createdDialogStack.Count <= 0)
            {
                return;
            }

            // Unity's overloaded comparison treats a destroyed dialog as null, which is how a
            // closed dialog is detected.
            if (createdDialogStack.Peek() != null)
            {
                return;
            }

            // Only one destroyed top dialog is removed per frame before the next one is revealed.
            createdDialogStack.Pop();
            if (createdDialogStack.Count > 0)
            {
                createdDialogStack.Peek().SetHide(false);
            }
        }

        private void DestroyAllDialog()
        {
            while (createdDialogStack.Count > 0)
            {
                var toRemove = createdDialogStack.Pop();
                // Entries already destroyed are popped without a second Destroy.
                if (toRemove != null)
                {
                    Destroy(toRemove.gameObject);
                }
            }
        }
    }
}
