// Stand-in for the game's Ragdoll class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Ragdoll : MonoBehaviour
{
    public float m_ttl;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Vector3 velocity, float hue, float saturation, float value, CharacterDrop characterDrop)
    {
    }
}
