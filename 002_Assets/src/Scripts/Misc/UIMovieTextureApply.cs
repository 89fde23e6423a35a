/*
 * Copies a VideoPlayer's output texture into a RawImage each frame once the player has one. The
 * component disables itself at Start if either reference is unassigned.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace PanoramaVideoDemo
{
    public class UIMovieTextureApply : MonoBehaviour
    {
        [SerializeField] private VideoPlayer player;
        [SerializeField] private RawImage rawImage;

        private void Start()
        {
            if (player == null || rawImage == null)
            {
                enabled = false;
            }
        }

        private void Update()
        {
            if (player.texture != null)
            {
                rawImage.texture = player.texture;
            }
        }
    }
}
