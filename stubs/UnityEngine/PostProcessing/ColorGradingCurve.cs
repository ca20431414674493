// Stand-in for the post-processing stack's UnityEngine.PostProcessing.ColorGradingCurve (not available here).
namespace UnityEngine.PostProcessing
{
    public sealed class ColorGradingCurve
    {
        public AnimationCurve curve;
        private readonly float m_ZeroValue;
        private readonly bool m_Loop;
        private readonly float m_Range;

        public ColorGradingCurve(AnimationCurve curve, float zeroValue, bool loop, Vector2 bounds)
        {
            this.curve = curve;
            m_ZeroValue = zeroValue;
            m_Loop = loop;
            m_Range = bounds.magnitude;
        }
    }
}
