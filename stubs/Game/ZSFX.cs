// Stand-in for the game's ZSFX sound effect component (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZSFX : MonoBehaviour
{
    private AudioSource m_audioSource;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_audioSource = GetComponent<AudioSource>();
    }
}
