// Stand-in for the game's Sign class (the host game's assembly, not available here).
using TMPro;
using UnityEngine;

public class Sign : MonoBehaviour
{
    public TextMeshProUGUI m_textWidget;

    private ZNetView m_nview;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_textWidget == null) m_textWidget = GetComponentInChildren<TextMeshProUGUI>();
    }
}
