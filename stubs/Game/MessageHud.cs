// Stand-in for the game's MessageHud on-screen message display (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static MessageHud instance;

    private string m_centerMessage = "";
    private string m_biomeFoundMessage = "";
    private readonly List<string> m_topLeftMessages = new List<string>();

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// This stub only stores the text and never draws it; icon, notifyCurrentPlayer and showAlways
    /// are ignored.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool notifyCurrentPlayer = false, bool showAlways = false)
    {
        if (amount > 1)
        {
            text = text + " x" + amount;
        }
        if (type == MessageType.TopLeft)
        {
            m_topLeftMessages.Add(text);
        }
        else
        {
            m_centerMessage = text;
        }
    }

    public void ShowBiomeFoundMsg(string text, bool playStinger)
    {
        m_biomeFoundMessage = text;
    }
}
