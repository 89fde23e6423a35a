// Stand-in for Unity's textures and sprites (Texture, Texture2D, ImageConversion, Sprite): an image is kept as its
// size, read from the PNG or JPEG header; pixels are not decoded and nothing is drawn.
using System;

namespace UnityEngine
{
    /// <summary>
    /// LoadImage, reached through ImageConversion, resizes a Texture2D to the width and height in
    /// its PNG IHDR chunk or JPEG start-of-frame marker. Sprite.Create keeps only the texture and
    /// its name.
    /// </summary>
    public enum TextureFormat
    {
        RGBA32 = 4,
        PVRTC_RGBA4 = 33
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        // Unity's texture for data it cannot read is 8x8 and red; other pixels are not decoded.
        private Color pixel = Color.white;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        /// <summary>
        /// Does nothing here, where Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true)
        {
        }

        public Color GetPixel(int x, int y) => pixel;

        internal bool Load(byte[] data)
        {
            int w, h;
            bool ok = ReadImageSize(data, out w, out h);
            width = ok ? w : 8;
            height = ok ? h : 8;
            pixel = ok ? Color.white : Color.red;
            return ok;
        }

        private static bool ReadImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24)
            {
                return false;
            }
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = Int(d, 16, 4);
                h = Int(d, 20, 4);
                return w > 0 && h > 0;
            }
            if (d[0] != 0xFF || d[1] != 0xD8)
            {
                return false;
            }
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF)
                {
                    return false;
                }
                int marker = d[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = Int(d, i + 5, 2);
                    w = Int(d, i + 7, 2);
                    return w > 0 && h > 0;
                }
                i += 2 + Int(d, i + 2, 2);
            }
            return false;
        }

        private static int Int(byte[] d, int offset, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
            {
                v = v << 8 | d[offset + i];
            }
            return v;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot are ignored.
            return new Sprite { texture = texture, name = texture.name };
        }
    }
}
