// Stand-in for Unity's UnityEngine.Texture2D and TextureFormat (the engine's assembly, not available here).
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture2D : Texture
    {
        private bool m_readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// Format, mipChain and linear are ignored; every texture here holds one Color per pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height) m_pixels[y * m_width + x] = color;
        }

        public Color[] GetPixels()
        {
            if (!m_readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            return (Color[])m_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_pixels.Length) throw new ArgumentException("Array size must match the texture size.");
            Array.Copy(colors, m_pixels, colors.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_pixels.Length) throw new ArgumentException("Array size must match the texture size.");
            for (int i = 0; i < colors.Length; i++) m_pixels[i] = colors[i];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            // Without an active render texture this throws, whereas Unity reads from the screen.
            if (from == null) throw new InvalidOperationException("ReadPixels needs an active render texture.");
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    if (sx < 0 || sy < 0 || sx >= from.m_width || sy >= from.m_height) continue;
                    SetPixel(destX + x, destY + y, from.m_pixels[sy * from.m_width + sx]);
                }
            }
        }

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            // Only turns off reading, whereas Unity also uploads the pixels to the GPU.
            if (makeNoLongerReadable) m_readable = false;
        }
    }
}
