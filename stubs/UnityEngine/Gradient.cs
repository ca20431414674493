// Stand-in for Unity's UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode (the engine's assembly, not available here).
namespace UnityEngine
{
    public enum GradientMode
    {
        Blend,
        Fixed,
        PerceptualBlend
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        /// <summary>
        /// These are read-only here, so keys change only through SetKeys. In Unity, colorKeys and
        /// alphaKeys can also be assigned directly.
        /// </summary>
        public GradientColorKey[] colorKeys => (GradientColorKey[])m_colorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])m_alphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_colorKeys = (GradientColorKey[])colorKeys.Clone();
            m_alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }
}
