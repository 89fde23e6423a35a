/*
 * Each frame, once the VideoPlayer on the same object has a texture, assigns it as the main
 * texture of every listed renderer's material.
 */
using UnityEngine;
using UnityEngine.Video;

namespace PanoramaVideoDemo.Playback
{
    [RequireComponent(typeof(VideoPlayer))]
    public class TextureApplyer : MonoBehaviour
    {
        [SerializeField] private MeshRenderer[] targetMeshRenderer; // Renderers whose material will receive the VideoPlayer texture.

        private VideoPlayer player;

        void Awake()
        {
            player = GetComponent<VideoPlayer>();
        }

        void Update()
        {
            // Frames before the player produces a texture leave the materials untouched.
            if (player.texture != null)
            {
                UpdateTexture();
            }
        }

        void UpdateTexture()
        {
            foreach (MeshRenderer t in targetMeshRenderer)
            {
                t.material.mainTexture = player.texture;
            }
        }
    }
}
