// Stand-in for Unity's UnityEngine.Audio.AudioMixer (the engine's assembly, not available here).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        internal readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            m_groups.FindAll(g => g.name.IndexOf(subPath ?? "", System.StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
    }
}
