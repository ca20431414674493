// Stand-in for the game's TextInput text entry dialog (the host game's assembly, not available here).
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public GameObject m_panel;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible() => instance != null && instance.m_panel != null && instance.m_panel.activeSelf;
}
