// Stand-in for the game's Console class (the host game's assembly, not available here): the in-game command console.
public class Console : Terminal
{
    private static Console m_instance;

    public static Console instance => m_instance;

    public static bool IsVisible() => m_instance != null && m_instance.m_chatWindow != null && m_instance.m_chatWindow.gameObject.activeInHierarchy;

    protected override void Awake()
    {
        base.Awake();
        m_instance = this;
    }

    private void OnDestroy()
    {
        if (m_instance == this)
            m_instance = null;
    }
}
