// Stand-in for the game's FejdStartup main menu scene controller (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class FejdStartup : MonoBehaviour
{
    public TMP_Text m_versionLabel;
    public GameObject m_menuList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (m_menuList != null)
        {
            m_menuList.SetActive(true);
        }
    }
}
