// Stand-in for Unity UI's Image (the engine's UI package, not available here).
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple = 0 }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }
}
