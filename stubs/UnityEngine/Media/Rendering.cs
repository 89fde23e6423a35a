// Stand-in for Unity's shaders, materials and renderers (Shader, Material, Renderer, MeshRenderer, LineRenderer,
// SpriteRenderer): materials keep the values set on them and renderers their materials; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Shader.PropertyToID hands out ids in the order names are first asked for, and every Material
    /// shares them; a Renderer swaps its shared materials for named copies on its first material
    /// read.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                int id;
                if (!propertyIds.TryGetValue(name, out id))
                {
                    propertyIds[name] = id = propertyIds.Count + 1;
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            // Gives a new shader for any name, where Unity returns null for a shader it cannot
            // find.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private Dictionary<int, object> properties = new Dictionary<int, object>();
        private HashSet<string> keywords = new HashSet<string>();

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// The shader argument is discarded.
        /// </summary>
        public Material(Shader shader) { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            renderQueue = source.renderQueue;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;

        public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;

        public void SetMatrix(int nameID, Matrix4x4 value) => properties[nameID] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { shared = new[] { value }; instanced = false; }
        }

        // Like Unity, the first read of material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { OwnMaterials(); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { OwnMaterials(); return (Material[])shared.Clone(); }
        }

        private void OwnMaterials()
        {
            if (!instanced)
            {
                shared = Array.ConvertAll(shared, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" });
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }
}
