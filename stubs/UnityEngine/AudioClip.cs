// Stand-in for Unity's UnityEngine.AudioClip (the engine's assembly, not available here).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private readonly float[] m_data;

        internal AudioClip(string name, float[] interleavedSamples, int channels, int frequency)
        {
            this.name = name;
            m_data = interleavedSamples;
            this.channels = channels;
            this.frequency = frequency;
        }

        public int channels { get; }
        public int frequency { get; }
        public int samples => channels == 0 ? 0 : m_data.Length / channels;
        public float length => frequency == 0 ? 0f : (float)samples / frequency;

        public bool GetData(float[] data, int offsetSamples)
        {
            // No load state exists here, so reads never fail because clip data is not loaded, as
            // they can in Unity.
            if (data == null || offsetSamples < 0) return false;
            int start = offsetSamples * channels;
            int count = Math.Max(0, Math.Min(data.Length, m_data.Length - start));
            Array.Copy(m_data, start, data, 0, count);
            return true;
        }
    }
}
