// Stand-in for Unity UI's LayoutRebuilder (the engine's UI package, not available here).
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
