// Stand-in for the game's Tutorial class with its nested TutorialText (the host game's assembly, not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    public List<TutorialText> m_texts = new List<TutorialText>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    [Serializable]
    public class TutorialText
    {
        public string m_name;
        public string m_globalKeyTrigger;
        public string m_tutorialTrigger;
        public string m_topic;
        public string m_label;
        public bool m_isMunin;
        public string m_text;
    }
}
