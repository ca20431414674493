// Stand-in for Unity's UnityEngine.Audio.AudioMixerGroup (the engine's assembly, not available here).
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal AudioMixer m_audioMixer;

        public AudioMixer audioMixer => m_audioMixer;
    }
}
