/*
 * Base for a container that turns a key-to-parameter dictionary into instantiated UI elements.
 * Subclasses supply the prefab and parent area for each key, an optional debug text and the
 * user-message element. InitializeElements destroys the previous elements, orders the keys with
 * DynamicUIConstant's comparer and creates each one in turn, recording it in createdElements so it
 * can be destroyed later.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.UI.DynamicUI
{
    /// <summary>
    /// Container defines where a dynamic UI element goes by element's key
    /// </summary>
    public abstract class DynamicUIContainerBase : MonoBehaviour
    {
        /// <summary>
        /// Owns every element this container instantiated, keyed by element key; RemoveAllElements
        /// destroys them all.
        /// </summary>
        protected Dictionary<string, DynamicUIElementBase> createdElements = new Dictionary<string, DynamicUIElementBase>();

        //========================
        // Implementation of Abstract Methods

        // Received different kinds of UIElements in different containers
        abstract protected DynamicUIElementBase GetPrefab(string key);
        // Put each UIElement in right position
        abstract protected RectTransform GetUIAreaContainer(string key);
        abstract protected Text GetDebugTextComponent();

        abstract public DynamicUIElementUserMessage GetUserMsgTextElement();


        //========================
        // Other Methods

        public void RemoveAllElements()
        {
            if (createdElements == null || createdElements.Count <= 0)
            {
                return;
            }

            foreach (var ele in createdElements.Values)
            {
                Destroy(ele.gameObject);
            }
            createdElements.Clear();
        }

        public void InitializeElements(Dictionary<string, object> dynamicUIEleDict)
        {
            // Null or empty input returns before anything is removed, so the previously created
            // elements stay in place.
            if (dynamicUIEleDict == null || dynamicUIEleDict.Count <= 0)
            {
                return;
            }

            // Clearing first also empties createdElements, so keys from an earlier call cannot
            // collide with the Add in CreateElement.
            RemoveAllElements();

            // See DynamicUIConstant.cs
            SortedDictionary<string, object> sortedDict = new SortedDictionary<string, object>(
                dynamicUIEleDict, DynamicUIConstant.keyComparerInstance);

            // Elements are created in comparer order, so those sharing an area are parented one
            // after another in that order.
            foreach (var pair in sortedDict)
            {
                CreateElement(pair.Key, pair.Value);
            }
        }

        protected void CreateElement(string key, object parameterObj)
        {
            var prefab = GetPrefab(key);
            // A key without a prefab is skipped with a warning and is not recorded in
            // createdElements.
            if (prefab == null)
            {
                Debug.LogWarning("DynamicUIContainerBase.CreateElement(): " 
                    + "Can't instantiate this element because prefab retrieve failed. key=" + key);
                return;
            }

            // worldPositionStays is false, so the prefab keeps its local layout relative to the
            // area it is placed in.
            var instantiatedEle = Instantiate(prefab, GetUIAreaContainer(key), false);
            instantiatedEle.SetInitialValue(key, parameterObj);

            // Subclasses adjust the element here, before it is recorded.
            ProcessNewElement(instantiatedEle);

            createdElements.Add(key, instantiatedEle);
        }

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        protected virtual void ProcessNewElement(DynamicUIElementBase ele)
        {

        }

        public void SetDebugText(List<string> textList)
        {
            Text textComponent = GetDebugTextComponent();
            // Containers without a debug text ignore debug output.
            if(textComponent == null)
            {
                return;
            }

            // Rebuilds the text from scratch, with each entry followed by a CRLF line break; an
            // empty list leaves it empty.
            textComponent.text = string.Empty;
            foreach(string contentText in textList)
            {
                textComponent.text += contentText + "\r\n";
            }
        }
    }
}
