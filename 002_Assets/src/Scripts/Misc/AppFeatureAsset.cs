/*
 * ScriptableObject registry that maps string keys to prefabs, loaded from a Resources path into a
 * static instance. Keys and elements are parallel lists: the position of a key in keys selects the
 * prefab at the same position in elements. Lookups return null until Load's callback has stored
 * the asset, when a key is absent, or when elements is shorter than keys.
 */
using UnityEngine;
using System.Collections.Generic;
using GalvaRio.IO;

namespace PanoramaVideoDemo
{
    [CreateAssetMenu(fileName = "FeatureAssetCollection", menuName = "Player360/AppFeatureAsset")]
    public class AppFeatureAsset : ScriptableObject
    {
        private const string RESOURCE_SUB_PATH = "FeatureAssetCollection";
        public static AppFeatureAsset instance;
        [SerializeField] private List<string> keys;
        [SerializeField] private GameObject[] elements;

        public static void Load()
        {
            if (instance == null)
            {
                // The asset is stored by the callback, and once it is set, further calls to Load
                // do nothing.
                new ResourceLoader<AppFeatureAsset>(RESOURCE_SUB_PATH, (result) =>
                {
                    instance = result;
                });
            }
        }

        public static T GetPrefabInstance<T>(string requestKey) where T : Object
        {
            if (instance == null)
            {
                return null;
            }
            if (!instance.keys.Contains(requestKey))
            {
                return null;
            }
            // IndexOf returns the first match, so a duplicated key always resolves to the element
            // at its first position.
            int index = instance.keys.IndexOf(requestKey);
            if (instance.elements.Length <= index)
            {
                return null;
            }
            return instance.elements[index].GetComponent<T>();
        }

        public static T CreateObjectInstance<T>(string requestKey, Transform parent = null, Vector3 position = default(Vector3), string objectName = "") where T : Object
        {
            if (instance == null)
            {
                return null;
            }
            if (!instance.keys.Contains(requestKey))
            {
                return null;
            }
            int index = instance.keys.IndexOf(requestKey);
            if (instance.elements.Length <= index)
            {
                return null;
            }
            // The prefab is checked for a T component before it is copied, so a wrong type returns
            // null without creating an object. The copy gets identity rotation and keeps Unity's
            // "(Clone)" name unless objectName is non-empty.
            if (instance.elements[index].GetComponent<T>() == null)
            {
                return null;
            }
            GameObject instOb = Instantiate(instance.elements[index], position, Quaternion.identity, parent);
            if (!string.IsNullOrEmpty(objectName))
            {
                instOb.name = objectName;
            }
            return instOb.GetComponent<T>();
        }

    }
}
