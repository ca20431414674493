// Stand-in for the game's SpawnAbility class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpawnAbility : MonoBehaviour
{
    private ItemDrop.ItemData m_weapon;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_weapon = item;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupAoe(Character owner, Vector3 velocity, Aoe aoe)
    {
    }
}
