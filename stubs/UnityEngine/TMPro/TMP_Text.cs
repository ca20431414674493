// Stand-in for TextMeshPro's TMP_Text and TextMeshProUGUI (the TextMeshPro package, not available here).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Setting text here only stores the string. TextMeshPro also marks the layout and mesh for
        /// rebuilding.
        /// </summary>
        public virtual string text { get; set; } = string.Empty;
        public TMP_FontAsset font { get; set; }
        public virtual Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; }
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public float wordSpacing { get; set; }
        public float lineSpacing { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
