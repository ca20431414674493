// Stand-in for Unity's UnityEngine.Rendering.ShadowCastingMode (the engine's assembly, not available here).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
