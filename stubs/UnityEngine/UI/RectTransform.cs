// Stand-in for Unity's RectTransform (the engine's UI module, not available here).
namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's RectTransform: rect, offsetMin and offsetMax are worked out on each read
    /// from anchors, pivot, sizeDelta and anchoredPosition, a parent that is not a RectTransform
    /// counts as a zero-size rect, and CopyLocalFrom also copies those five values.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += new Vector2(offset.x * (1f - pivot.x), offset.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
            }
        }

        public Rect rect
        {
            get
            {
                Rect parentRect = parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
                float width = sizeDelta.x + parentRect.width * (anchorMax.x - anchorMin.x);
                float height = sizeDelta.y + parentRect.height * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect parentRect = parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
            Vector2 delta = sizeDelta;
            if (axis == Axis.Horizontal) delta.x = size - parentRect.width * (anchorMax.x - anchorMin.x);
            else delta.y = size - parentRect.height * (anchorMax.y - anchorMin.y);
            sizeDelta = delta;
        }

        protected override void CopyLocalFrom(Transform source)
        {
            base.CopyLocalFrom(source);
            if (source is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
