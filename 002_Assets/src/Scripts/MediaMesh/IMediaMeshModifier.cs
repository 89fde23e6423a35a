using UnityEngine;

namespace PanoramaVideoDemo.MediaMesh
{
    /// <summary>
    /// Implemented by objects that adjust a media mesh from a texture's width and height.
    /// </summary>
    public interface IMediaMeshModifier
    {
        void SetMeshParameter(Vector2 textureSize);
    }
}
