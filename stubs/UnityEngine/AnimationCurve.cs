// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe (the engine's assembly, not available here).
namespace UnityEngine
{
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_keys.Clone();
            set => m_keys = (Keyframe[])value.Clone();
        }

        public int length => m_keys.Length;
    }
}
