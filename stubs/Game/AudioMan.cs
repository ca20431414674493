// Stand-in for the game's AudioMan audio manager (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    public AudioMixer m_masterMixer;
    public List<AudioClip> m_randomAmbientClips = new List<AudioClip>();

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

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool SelectRandomAmbientClip(out AudioClip clip)
    {
        clip = null;
        if (m_randomAmbientClips.Count == 0)
        {
            return false;
        }
        clip = m_randomAmbientClips[Random.Range(0, m_randomAmbientClips.Count)];
        return clip != null;
    }
}
