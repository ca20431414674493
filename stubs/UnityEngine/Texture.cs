// Stand-in for Unity's UnityEngine.Texture, TextureWrapMode and FilterMode (the engine's assembly, not available here).
namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        internal int m_width, m_height;
        internal Color[] m_pixels = new Color[0];

        public int width => m_width;
        public int height => m_height;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Allocate(int w, int h)
        {
            m_width = w;
            m_height = h;
            m_pixels = new Color[w * h];
        }
    }
}
