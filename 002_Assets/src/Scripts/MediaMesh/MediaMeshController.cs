/*
 * Holds the renderers of a media mesh and exposes them through a static instance, so other code
 * can swap materials, textures and visibility. The main renderer gets a 2D or 3D material, its
 * texture, and a white or black tint. Sub renderers get their own textures and are switched on or
 * off together. The overlay is shown through its switch animation when one is set, otherwise by
 * its renderer, and each change is passed on to DynamicSceneUIManager.
 */
using GalvaRio.ExComponent;
using GalvaRio;
using PanoramaVideoDemo.UI;
using UnityEngine;
namespace PanoramaVideoDemo.MediaMesh
{
    public class MediaMeshController : MonoBehaviour
    {
        [SerializeField] private MeshRenderer mainMediaMeshRenderer = null;
        [SerializeField] private MeshRenderer[] subMediaMeshRendererArray = null;
        [SerializeField] private GameObject mediaMeshModifierGO = null;
        [SerializeField] private MeshRenderer mediaOverlayRenderer = null;
        [SerializeField] private MeshRenderer viewOverlayRenderer = null;
        [SerializeField] private SimpleSwitchAnimationBase viewOverlaySphereOnOffAnim = null;
        [Space(10), SerializeField] private Material material2D = null;
        [SerializeField] private Material material3D = null;
        /// <summary>
        /// Set in Awake, so it is null before that; if several controllers exist, the one that
        /// awoke last wins.
        /// </summary>
        public static MediaMeshController instance { get; private set; }
        private void Awake()
        {
            instance = this;
        }
        private void Start()
        {
        }
        #region PublicMethod
        public MeshRenderer GetMainRenderer() { return mainMediaMeshRenderer; }
        public MeshRenderer GetMediaBlockerRenderer() { return mediaOverlayRenderer; }
        public void SetMediaMaterial(bool isStereo)
        {
            // Reading .material afterwards returns this renderer's own copy, so later colour and
            // texture changes apply to it and not to the shared asset.
            if (!isStereo) { mainMediaMeshRenderer.material = material2D; }
            else { mainMediaMeshRenderer.material = material3D; }
        }
        public void SetMediaMeshParameter(Vector2 textureSize)
        {
            if (mediaMeshModifierGO != null)
            {
                // Looked up on each call; a missing object or component leaves the mesh unchanged.
                IMediaMeshModifier modifier = mediaMeshModifierGO.GetComponent<IMediaMeshModifier>();
                if (modifier != null) { modifier.SetMeshParameter(textureSize); }
            }
        }
        public void SetMediaOpen(bool _open)
        {
            foreach (MeshRenderer subRenderer in subMediaMeshRendererArray)
            {
                if (subRenderer != null) { subRenderer.enabled = _open; }
            }
            if (_open) { mainMediaMeshRenderer.material.color = Color.white; }
            else { mainMediaMeshRenderer.material.color = Color.black; }
        }
        public void SetMediaRendererTexture(Texture2D mainTexture, params Texture2D[] subTexture)
        {
            mainMediaMeshRenderer.material.mainTexture = mainTexture;
            // Only pairs that exist on both sides are used: three textures with two renderers
            // assign the first two, and a call with no sub textures assigns none.
            int activeSubTextureCount = (subTexture.Length < subMediaMeshRendererArray.Length ? subTexture.Length : subMediaMeshRendererArray.Length);
            for (int i = 0; i < activeSubTextureCount; i++)
            {
                if (subTexture[i] != null && subMediaMeshRendererArray[i] != null && subMediaMeshRendererArray[i].materials.Length > 0)
                {
                    subMediaMeshRendererArray[i].material.mainTexture = subTexture[i];
                }
            }
        }

        public void SetOverlayOpen(bool _open)
        {
            // The animation takes precedence; the renderer is toggled directly only when no
            // animation is assigned.
            if (viewOverlaySphereOnOffAnim != null) { viewOverlaySphereOnOffAnim.Switch(_open, false); }
            else
            {
                viewOverlayRenderer.enabled = _open;
                if (_open) { viewOverlayRenderer.material.color = new Color(0, 0, 0, 100); }
            }
            DynamicSceneUIManager.RequestLockCenterAction(_open);
        }
        #endregion
    }
}
