// Stand-in for the game's Chat class (the host game's assembly, not available here): the chat window, whose "/" lines run commands.
using System;

public class Chat : Terminal
{
    private static Chat m_instance;

    public static Chat instance => m_instance;

    public bool HasFocus() => m_input != null && m_input.gameObject.activeInHierarchy;

    public void AddString(string user, string text, Talker.Type type, bool timestamp = false)
    {
        string line = string.IsNullOrEmpty(user) ? text : user + ": " + text;
        AddString(timestamp ? DateTime.Now.ToString("HH:mm") + " " + line : line);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    protected override void InputText()
    {
        string text = m_input.text;
        if (text.StartsWith("/", StringComparison.Ordinal))
            TryRunCommand(text.Substring(1));
        else
            AddString(string.Empty, text, Talker.Type.Normal);
    }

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
