/*
 * Defines the fixed display order of dynamic UI keys and a comparer that sorts keys by it. The
 * static constructor fills the order list once and creates the shared comparer, which containers
 * pass to a SortedDictionary so elements are created in this order.
 */
using System.Collections.Generic;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.UI.DynamicUI
{
    static public class DynamicUIConstant
    {
        /// <summary>
        /// An entry's position is its rank; earlier entries sort first.
        /// </summary>
        private static List<string> orderIndexList;
        static DynamicUIConstant()
        {
            List<string> templist = new List<string>();
            templist.Add(CommandType.clearWatchCount.ToString());
            templist.Add(CommandType.debugRefresh.ToString());
            templist.Add(CommandType.backToHubSelector.ToString());

            templist.Add(CommandType.none.ToString());
            templist.Add(CommandType.back.ToString());
            templist.Add(CommandType.home.ToString());
            templist.Add(CommandType.previous.ToString());
            templist.Add(CommandType.play.ToString());
            templist.Add(CommandType.pause.ToString());
            templist.Add(CommandType.playPause.ToString());
            templist.Add(CommandType.playbackSpeed.ToString());
            templist.Add(CommandType.forward.ToString());
            templist.Add(CommandType.audioVolume.ToString());
            templist.Add(CommandType.playbackPosition.ToString());

            orderIndexList = templist;

            keyComparerInstance = new KeyComparer();
        }

        public static int GetOrderIndex(string key)
        {
            // List.IndexOf returns -1 for an unlisted key, so such keys, such as "LoadingCircle",
            // sort before every listed key.
            return orderIndexList.IndexOf(key);
        }

        public static KeyComparer keyComparerInstance;
        public class KeyComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                // Different ranks decide by rank, for example debugRefresh (1) before back (4);
                // equal ranks, including two unlisted keys at -1, fall back to ordinal comparison,
                // so distinct keys never compare as 0, which SortedDictionary would treat as a
                // duplicate.
                return GetOrderIndex(x) != GetOrderIndex(y) ? GetOrderIndex(x).CompareTo(GetOrderIndex(y)) : string.CompareOrdinal(x, y);
            }

        }
    }
}
