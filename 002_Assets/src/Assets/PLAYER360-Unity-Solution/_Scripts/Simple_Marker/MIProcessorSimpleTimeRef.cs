/*
 * Media interaction processor that shows each generated element only while the timer's current
 * time lies in that element's time window. The windows are recorded per element as the elements
 * are created. UpdateMediaInteraction runs on start and on each later call, compares the windows
 * with timeRef and toggles visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive
{
    public class MIProcessorSimpleTimeRef : MIManagerProcesserBase
    {
        private Dictionary<MIElementBase, MediaInteractionDataModel.TimeData> elementTimeData = new Dictionary<MIElementBase, MediaInteractionDataModel.TimeData>();
        private bool showing = false;

        public MIProcessorSimpleTimeRef(MIDefineObject defineObject, Transform parent, TimeRef timer) : base(defineObject, parent, timer)
        {
        }

        protected override MIElementBase CreateMIElement(MediaInteractionDataModel mid, Transform parentContainer, int index)
        {
            MIElementBase miObject = base.CreateMIElement(mid, parentContainer, index);
            if (miObject != null)
            {
                // Null time data is stored too and means the element is always shown.
                elementTimeData[miObject] = mid.miTimeData;
            }
            return miObject;
        }

        public override void ClearMIElements()
        {
            showing = false;
            base.ClearMIElements();
            elementTimeData.Clear();
        }

        public override void StartShowMediaInteraction()
        {
            showing = true;
            UpdateMediaInteraction();
        }

        public override void StopShowMediaInteraction()
        {
            showing = false;
            base.StopShowMediaInteraction();
        }

        public override void UpdateMediaInteraction()
        {
            if (!showing)
            {
                return;
            }
            int currentTime = timeRef.currentTime;
            foreach (MIElementBase mieb in this.generatedElements)
            {
                // Relies on every generated element having an entry; an element without one throws
                // KeyNotFoundException.
                MediaInteractionDataModel.TimeData timeData = elementTimeData[mieb];
                // Start is inclusive and end exclusive: with 1000 and 5000, an element shows from
                // 1000 ms through 4999 ms and hides at 5000.
                bool show = timeData == null || (currentTime >= timeData.startTimeMS && currentTime < timeData.endTimeMS);
                // SetShow runs only when visibility changes, not on every update.
                if (mieb.showed != show)
                {
                    mieb.SetShow(show);
                }
            }
        }
    }
}
