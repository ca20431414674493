// Stand-in for Unity UI's Scrollbar (the engine's UI package, not available here).
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public enum Direction { BottomToTop = 2 }

        private float m_Size = 0.2f;

        public Direction direction { get; set; }
        public RectTransform handleRect { get; set; }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
    }
}
