// Stand-in for Unity's UnityEngine.GUISkin (the engine's assembly, not available here).
namespace UnityEngine
{
    public class GUISkin : ScriptableObject
    {
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle();
        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle();
    }
}
