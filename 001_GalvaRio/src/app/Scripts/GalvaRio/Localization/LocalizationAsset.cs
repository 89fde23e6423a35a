/*
 * Holds one language's text: a base JSON table plus extra JSON tables, each named by the
 * extraTextHeader entry at the same index.
 */
using UnityEngine;

namespace GalvaRio.Localization
{
    [CreateAssetMenu(fileName = "lan-con", menuName = "Localization/LocalizationAsset", order = 36)]
    public class LocalizationAsset : ScriptableObject
    {
        public TextAsset baseText;
        [Header("Extra texts")]
        public TextAsset[] extraText;
        public string[] extraTextHeader;
    }
}
