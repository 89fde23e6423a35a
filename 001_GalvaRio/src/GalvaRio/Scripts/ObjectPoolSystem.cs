/*
 * Pools GameObjects by string key in static state shared by the whole app. AddToPooling
 * deactivates an object and moves it under the pooling parent. RetrieveFromPooling pops the most
 * recently added one and places it under a given parent, and ClearObjectPooling destroys
 * everything pooled. Until SetPoolingParent is called the parent is null, so pooled objects go to
 * the scene root.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio
{
    // Keyed pool of deactivated GameObjects kept under the pooling parent.
    public static class ObjectPoolSystem
    {
        private static Transform poolingParent;
        private static Dictionary<string, List<GameObject>> pooledObjects = new Dictionary<string, List<GameObject>>();

        public static void SetPoolingParent(Transform parent)
        {
            poolingParent = parent;
        }

        public static void AddToPooling(string key, GameObject go)
        {
            if (go == null)
                return;
            if (!pooledObjects.ContainsKey(key))
                pooledObjects[key] = new List<GameObject>();
            // An object already pooled under this key isn't added twice; the check covers this key
            // only.
            if (pooledObjects[key].Contains(go))
                return;
            go.SetActive(false);
            // false keeps the local position, rotation and scale instead of the world pose.
            go.transform.SetParent(poolingParent, false);
            pooledObjects[key].Add(go);
        }

        // Returns null when the pool holds nothing for the key.
        public static GameObject RetrieveFromPooling(string key, Transform parent, Vector3 localPosition, bool setActive)
        {
            List<GameObject> list;
            if (!pooledObjects.TryGetValue(key, out list))
                return null;
            // Drops entries destroyed elsewhere, which Unity's equality reports as null.
            list.RemoveAll(go => go == null);
            if (list.Count == 0)
                return null;
            // Taking the last entry makes the pool last-in first-out and keeps the removal cheap.
            GameObject result = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            // The parent is set before the local position, so the position is relative to the new
            // parent.
            result.transform.SetParent(parent, false);
            result.transform.localPosition = localPosition;
            result.SetActive(setActive);
            return result;
        }

        public static T RetrieveFromPooling<T>(string key, Transform parent, Vector3 localPosition, bool setActive) where T : Component
        {
            GameObject go = RetrieveFromPooling(key, parent, localPosition, setActive);
            return go == null ? null : go.GetComponent<T>();
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, but the dictionary is emptied at once; the
        /// pooling parent is kept.
        /// </summary>
        public static void ClearObjectPooling()
        {
            foreach (List<GameObject> list in pooledObjects.Values)
            {
                foreach (GameObject go in list)
                {
                    if (go != null)
                        Object.Destroy(go);
                }
            }
            pooledObjects.Clear();
        }
    }
}
