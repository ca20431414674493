// Stand-in for TextMeshPro's TMP_FontAsset (the TextMeshPro package, not available here).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
