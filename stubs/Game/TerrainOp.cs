// Stand-in for the game's TerrainOp class (the host game's assembly, not available here).
using System;
using UnityEngine;

public class TerrainOp : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
        public float m_levelOffset;
        public float m_levelRadius = 2f;
        public float m_raiseRadius = 2f;
        public float m_smoothRadius = 2f;
        public bool m_paintCleared = true;
        public float m_paintRadius = 2f;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(ZPackage pkg, GameObject prefab)
        {
            pkg.Write(m_levelOffset);
            pkg.Write(m_levelRadius);
            pkg.Write(m_raiseRadius);
            pkg.Write(m_smoothRadius);
            pkg.Write(m_paintCleared);
            pkg.Write(m_paintRadius);
        }
    }

    public Settings m_settings = new Settings();
    public EffectList m_onPlacedEffect = new EffectList();

    private void Awake()
    {
        OnPlaced();
        Destroy(gameObject);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnPlaced()
    {
        m_onPlacedEffect.Create(transform.position + Vector3.up * m_settings.m_levelOffset, Quaternion.identity, null, 1f, -1);
    }
}
