// Stand-in for Unity's UnityEngine.RenderTexture and its format enums (the engine's assembly, not available here).
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Always allocates a new texture and ignores depth, format and readWrite, whereas Unity
        /// reuses pooled temporary textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var texture = new RenderTexture();
            texture.Allocate(width, height);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.Allocate(0, 0);
        }
    }
}
