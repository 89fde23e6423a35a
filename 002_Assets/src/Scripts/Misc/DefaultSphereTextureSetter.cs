/*
 * Puts the first non-null texture from a serialized list on a mesh's material when the component
 * starts. SetInitTexture replaces that list and only has an effect if called before Start.
 */
using GalvaRio.ExComponent;
using UnityEngine;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Set sphere setter.
    /// </summary>
    public class DefaultSphereTextureSetter : MonoBehaviour
    {
        [SerializeField] private MeshRenderer meshRenderer;
        [SerializeField] private Texture2D[] textureArray;

        private void Start()
        {
            foreach (Texture2D tex in textureArray)
            {
                if (tex != null)
                {
                    // Reading .material creates a per-renderer material instance, so other
                    // renderers that share the material stay unchanged.
                    meshRenderer.material.mainTexture = tex;
                    break;
                }
            }
        }

        public void SetInitTexture(params Texture2D[] newTextureArray)
        {
            textureArray = newTextureArray;
        }
    }
}
