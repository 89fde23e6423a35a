/*
 * Maps each scene view type to the media mesh controller prefab that renders it, using two
 * parallel serialized lists where a type's position in keys picks the prefab at the same position
 * in elements.
 */
using System.Collections.Generic;
using PanoramaVideoDemo.Model;
using UnityEngine;

namespace PanoramaVideoDemo.MediaMesh
{
    [CreateAssetMenu(fileName = "MediaMeshAsset", menuName = "Player360/MediaMeshAsset")]
    public class MediaMeshAsset : ScriptableObject
    {
        [SerializeField] private List<SceneViewType> keys;
        [SerializeField] private MediaMeshController[] elements;

        public MediaMeshController GetPrefab(SceneViewType viewType)
        {
            int index = keys.IndexOf(viewType);
            // A missing type and a key whose index runs past the elements array both log an error
            // and return null.
            if (index < 0 || elements.Length <= index)
            {
                Debug.LogError("MediaMeshAsset.GetPrefab() mesh not defined! type=" + viewType);
                return null;
            }
            return elements[index];
        }
    }
}
