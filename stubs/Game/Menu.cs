// Stand-in for the game's in-game Menu (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Menu : MonoBehaviour
{
    public static Menu instance;

    public GameObject m_root;
    public RectTransform menuEntriesParent;

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (m_root != null)
        {
            m_root.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (IsActive())
            {
                OnClose();
            }
            else
            {
                Show();
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        if (m_root != null)
        {
            m_root.SetActive(true);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        if (m_root != null)
        {
            m_root.SetActive(false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClose()
    {
        Hide();
    }

    public static bool IsActive() => instance != null && instance.m_root != null && instance.m_root.activeSelf;
}
