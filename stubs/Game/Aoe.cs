// Stand-in for the game's Aoe class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    private int m_level;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_level = item != null ? item.m_quality : m_level;
    }
}
