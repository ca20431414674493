// Stand-in for the game's TerrainModifier class (the host game's assembly, not available here).
using UnityEngine;

public class TerrainModifier : MonoBehaviour
{
    public float m_levelOffset;
    public float m_levelRadius = 2f;
    public float m_smoothRadius = 2f;
    public bool m_paintCleared = true;
    public float m_paintRadius = 2f;
    public EffectList m_onPlacedEffect = new EffectList();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPlaced()
    {
        m_onPlacedEffect.Create(transform.position + Vector3.up * m_levelOffset, Quaternion.identity, null, 1f, -1);
    }
}
