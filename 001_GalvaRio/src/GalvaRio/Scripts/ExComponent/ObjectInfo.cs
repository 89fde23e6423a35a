/*
 * Keeps a serialized list of text lines on a GameObject. SetInfo appends lines and clears the list
 * first when reset is true; a null array can only clear.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.ExComponent
{
    // Debug lines about this object, shown in the inspector.
    public class ObjectInfo : MonoBehaviour
    {
        [SerializeField]
        private List<string> infoLines = new List<string>();

        public void SetInfo(bool reset, params string[] lines)
        {
            if (reset)
                infoLines.Clear();
            if (lines != null)
                infoLines.AddRange(lines);
        }
    }
}
