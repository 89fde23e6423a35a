/*
 * Changes the renderer's materials in place. SetColor and SetAlpha edit every material,
 * SetEnableRendering toggles the renderer, and SetRenderMode writes the _Mode, blend, depth-write,
 * keyword and render queue settings the Standard shader uses for Opaque or Fade. The materials are
 * fetched once and reused.
 */
using UnityEngine;

namespace GalvaRio.ExComponent
{
    // Edits the Standard shader materials of the renderer: color, alpha, rendering on/off, blend mode.
    [RequireComponent(typeof(Renderer))]
    public class StandardShaderEditingWrapper : MonoBehaviour
    {
        // Values of the Standard shader's _Mode.
        public enum StandardShaderRenderMode
        {
            Opaque = 0,
            Fade = 2
        }

        private Material[] materials;
        /// <summary>
        /// Null until the first SetRenderMode call, so that call always writes the properties;
        /// later calls with the same mode return early.
        /// </summary>
        private StandardShaderRenderMode? renderMode;

        private Material[] GetMaterials()
        {
            // Renderer.materials gives this renderer its own material instances and allocates a
            // new array on each read, so it is read once and cached.
            if (materials == null)
                materials = GetComponent<Renderer>().materials;
            return materials;
        }

        public void SetColor(Color color)
        {
            foreach (Material m in GetMaterials())
                m.color = color;
        }

        public void SetAlpha(float alpha)
        {
            foreach (Material m in GetMaterials())
            {
                Color c = m.color;
                c.a = alpha;
                m.color = c;
            }
        }

        public void SetEnableRendering(bool enable)
        {
            GetComponent<Renderer>().enabled = enable;
        }

        public void SetRenderMode(StandardShaderRenderMode mode)
        {
            if (renderMode == mode)
                return;
            renderMode = mode;
            bool opaque = mode == StandardShaderRenderMode.Opaque;
            foreach (Material m in GetMaterials())
            {
                m.SetFloat("_Mode", (float)mode);
                m.SetFloat("_SrcBlend", opaque ? 1f : 5f); // BlendMode One : SrcAlpha
                m.SetFloat("_DstBlend", opaque ? 0f : 10f); // BlendMode Zero : OneMinusSrcAlpha
                // Fade surfaces don't write depth, so they don't hide what is drawn behind them
                // later.
                m.SetFloat("_ZWrite", opaque ? 1f : 0f);
                if (opaque)
                    m.DisableKeyword("_ALPHABLEND_ON");
                else
                    m.EnableKeyword("_ALPHABLEND_ON");
                // -1 makes the material use its shader's own queue; 3000 is Unity's Transparent
                // queue, which is drawn after opaque geometry.
                m.renderQueue = opaque ? -1 : 3000;
            }
        }
    }
}
