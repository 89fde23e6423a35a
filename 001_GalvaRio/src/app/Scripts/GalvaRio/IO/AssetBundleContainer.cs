/*
 * Keeps one loaded AssetBundle per name in a static cache. Each bundle is loaded from the local
 * bundle folder on first request and reused until it is unloaded.
 */
using System.Collections.Generic;
using GalvaRio.Network;
using UnityEngine;

namespace GalvaRio.IO
{
    /// <summary>
    /// Assetbundle 下載後就加入這裡，後續讀取直接使用。
    /// </summary>
    public static class AssetBundleContainer
    {
        private static Dictionary<string, AssetBundle> loadedAssetBundle = new Dictionary<string, AssetBundle>();

        static void AddBundle(string bundleName)
        {
            loadedAssetBundle[bundleName] = AssetBundle.LoadFromFile(GalvaRioUtility.PathCombiner(NetworkConstant.PATH_ASSETBUNDLE, bundleName));
        }

        public static AssetBundle GetBundle(string bundleName)
        {
            // A null entry, for example from a failed LoadFromFile, is loaded again instead of
            // being returned.
            if (!loadedAssetBundle.ContainsKey(bundleName) || loadedAssetBundle[bundleName] == null)
            {
                AddBundle(bundleName);
            }
            return loadedAssetBundle[bundleName];
        }

        public static void UnloadBundle(string bundleName)
        {
            // The name must already be a key, or the indexer throws. Unload(false) keeps assets
            // that were already loaded from the bundle.
            if (loadedAssetBundle[bundleName] != null)
            {
                loadedAssetBundle[bundleName].Unload(false);
            }
            loadedAssetBundle.Remove(bundleName);
        }
    }

}
