// Stand-in for the game's TabHandler tab strip (the host game's assembly, not available here).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TabHandler : MonoBehaviour
{
    [Serializable]
    public class Tab
    {
        public Button m_button;
    }

    public List<Tab> m_tabs = new List<Tab>();
}
