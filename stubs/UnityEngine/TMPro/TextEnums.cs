// Stand-in for TextMeshPro's text option enums (the TextMeshPro package, not available here).
using System;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center = 514,
        BottomRight = 1028,
        MidlineLeft = 4097,
        MidlineRight = 4100
    }

    [Flags]
    public enum FontStyles
    {
        Bold = 1
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1
    }

    public enum TextWrappingModes
    {
        NoWrap = 0
    }
}
