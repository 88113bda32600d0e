// Stand-in for the Unity engine: Texture2D, a texture holding its pixels (row 0 at the bottom).
// FromRgba builds one from RGBA bytes (top row first, as image decoders give them).
using System;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        internal Color32[] m_pixels;

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            format = textureFormat;
            m_pixels = new Color32[width * height];
        }

        /// <summary>Stand-in helper: a texture from RGBA bytes whose first row is the image's top.</summary>
        public static Texture2D FromRgba(int width, int height, byte[] rgba)
        {
            Texture2D t = new Texture2D(width, height);
            t.LoadRgba(width, height, rgba);
            return t;
        }

        /// <summary>Stand-in helper: replaces size and pixels with RGBA bytes, top row first.</summary>
        public void LoadRgba(int width, int height, byte[] rgba)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int src = ((height - 1 - y) * width + x) * 4;
                    m_pixels[y * width + x] = new Color32(rgba[src], rgba[src + 1], rgba[src + 2], rgba[src + 3]);
                }
            }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height)
            {
                m_pixels[y * m_width + x] = color;
            }
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable)
            {
                isReadable = false;
            }
        }

        /// <summary>Copies pixels from the active render texture into this one.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            if ((object)from == null)
            {
                return;
            }
            int w = (int)source.width;
            int h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    if (sx < from.width && sy < from.height)
                    {
                        SetPixel(destX + x, destY + y, from.m_pixels[sy * from.width + sx]);
                    }
                }
            }
        }

        internal override Object CloneAsset()
        {
            Texture2D copy = (Texture2D)base.CloneAsset();
            copy.m_pixels = (Color32[])m_pixels.Clone();
            return copy;
        }
    }
}
