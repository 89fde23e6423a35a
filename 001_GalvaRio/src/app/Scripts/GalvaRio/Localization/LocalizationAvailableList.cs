/*
 * An editor-created asset that lists the available language codes, with the first one as the
 * default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.Localization
{
    [CreateAssetMenu(fileName = "LocalizationList", menuName = "Localization/LocalizationList", order = 36)]
    public class LocalizationAvailableList : ScriptableObject
    {
        [Tooltip("First is the default.")]
        public List<string> availableLanCodeList;
    }
}
