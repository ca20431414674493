// Stand-in for Unity's UnityEngine.AudioSource (the engine's assembly, not available here).
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        internal bool m_playing;
        internal readonly List<AudioClip> m_oneShots = new List<AudioClip>();

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public bool spatialize { get; set; }
        public float maxDistance { get; set; } = 500f;

        /// <summary>
        /// m_playing stays true until Stop, even without loop; Unity stops a non-looping clip at
        /// its end.
        /// </summary>
        public void Play() => m_playing = clip != null;

        public void Stop()
        {
            m_playing = false;
            m_oneShots.Clear();
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) m_oneShots.Add(clip);
        }
    }
}
