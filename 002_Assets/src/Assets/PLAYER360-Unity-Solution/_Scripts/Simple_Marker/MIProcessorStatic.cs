/*
 * Holds the data-to-element step shared by processors, plus a processor that shows everything at
 * once. MIManagerProcesserBase keeps the data array from SetMIData, creates one element per
 * allowed entry through the prefab table, and records them in generatedElements. On clear it
 * unloads each element and returns it to the object pool under the same prefix-and-type key that
 * InstantiateMIElement reads from. MIProcessorStatic has no timing: it shows every created element
 * when asked.
 */
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive
{
    public abstract class MIManagerProcesserBase
    {
        protected MIDefineObject preDefinedElementsObject;
        protected Transform parentContainer;
        protected TimeRef timeRef;

        protected MediaInteractionDataModel[] interactiveDataCollection;
        /// <summary>
        /// Only elements actually created, in data order; CreateMIElements does not clear it, so
        /// calling it twice without ClearMIElements adds a second set.
        /// </summary>
        protected List<MIElementBase> generatedElements;

        public MIManagerProcesserBase(MIDefineObject defineObject, Transform parent, TimeRef timer)
        {
            preDefinedElementsObject = defineObject;
            parentContainer = parent;
            timeRef = timer;

            this.generatedElements = new List<MIElementBase>();
        }

        public void SetMIData(params MediaInteractionDataModel[] dataCollection)
        {
            this.interactiveDataCollection = dataCollection;
        }

        public virtual void CreateMIElements()
        {
            if (interactiveDataCollection == null || interactiveDataCollection.Length <= 0)
            {
                return;
            }
            Debug.Log("MIManagerProcesserBase.CreateMIElements(): Start creating media interactive elements. count=" + interactiveDataCollection.Length);

            // The data index i goes into the object name, so skipped entries leave gaps, for
            // example 0_type and 2_type with no 1_.
            for (int i = 0; i < interactiveDataCollection.Length; i++)
            {
                var item = interactiveDataCollection[i];
                CreateMIElement(item, parentContainer, i);
            }
        }
        public virtual System.Collections.IEnumerator CreateMIElements_PostProcess()
        {
            yield break;
        }

        public virtual void ClearMIElements()
        {
            if (this.generatedElements.Count > 0)
            {
                foreach (var item in this.generatedElements)
                {
                    item.Unload();
                    // Returns the object to the pool under the key InstantiateMIElement looks up,
                    // so a later element of the same type reuses it.
                    GalvaRio.ObjectPoolSystem.AddToPooling(AppConstant.OBJECT_KEY_MEDIAINTERACTIVE_PREFIX + item.elementType, item.gameObject);
                }
                this.generatedElements.Clear();
            }
        }

        protected virtual MIElementBase CreateMIElement(
            Model.MediaInteractionDataModel mid, Transform parentContainer, int index)
        {
            // Entries the specification rejects, or whose type has no prefab, are skipped and
            // return null without being added to generatedElements.
            if (!MISpecification.CanCreateMIElement(mid))
            {
                return null;
            }
            
            MIElementBase loadedPrefab = this.preDefinedElementsObject.GetElementPrefab(mid.miType);

            if (loadedPrefab == null)
            {
                Debug.LogError("MIManagerProcesserBase.CreateMIElement: type not defined! type=" + mid.miType);
                return null;
            }

            // No show callback is passed, so these elements raise no show event.
            MIElementBase miObject = loadedPrefab.InstantiateMIElement(parentContainer, mid, null);

            if (mid == null)
            {
                Debug.LogError("Feature test mid is null!! typename=" + mid.miType);
            }

            miObject.name = index + "_" + mid.miType;

            this.generatedElements.Add(miObject);
            return miObject;
        }

        /// <summary>
        /// Returns the live list, unsorted in the base class; MIManager loads elements in this
        /// order.
        /// </summary>
        public virtual List<MIElementBase> GetSortedElementList()
        {
            return this.generatedElements;
        }

        /// <summary>
        /// Pause hides all elements; resume calls the subclass's start, which for the static
        /// processor shows all of them again and starts loading any that are not loaded.
        /// </summary>
        public virtual void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                StopShowMediaInteraction();
            }
            else
            {
                StartShowMediaInteraction();
            }
        }

        public virtual void StopShowMediaInteraction()
        {
            foreach (MIElementBase mieb in this.generatedElements)
            {
                mieb.SetShow(false);
            }
        }

        public abstract void StartShowMediaInteraction();

        public virtual void UpdateMediaInteraction()
        {
        }
    }

    public class MIProcessorStatic : MIManagerProcesserBase
    {
        public MIProcessorStatic(MIDefineObject defineObject, Transform parent) : base(defineObject, parent, null)
        {
        }

        public override void StartShowMediaInteraction()
        {
            foreach (MIElementBase mieb in this.generatedElements)
            {
                mieb.SetShow(true);
            }
        }
    }
}
