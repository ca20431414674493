// Stand-in for Unity's UnityEngine.Graphics (the engine's assembly, not available here).
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// Copies the nearest source pixel and ignores filterMode, whereas Unity draws the source
        /// through a blit shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.m_height; y++)
            {
                for (int x = 0; x < dest.m_width; x++)
                {
                    int sx = source.m_width == 0 ? 0 : x * source.m_width / dest.m_width;
                    int sy = source.m_height == 0 ? 0 : y * source.m_height / dest.m_height;
                    dest.m_pixels[y * dest.m_width + x] = source.m_pixels.Length == 0 ? default : source.m_pixels[sy * source.m_width + sx];
                }
            }
        }
    }
}
