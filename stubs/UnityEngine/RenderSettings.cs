// Stand-in for Unity's UnityEngine.RenderSettings (the engine's assembly, not available here).
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}
