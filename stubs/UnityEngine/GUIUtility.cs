// Stand-in for Unity's UnityEngine.GUIUtility (the engine's assembly, not available here).
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
