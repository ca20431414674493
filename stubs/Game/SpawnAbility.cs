// Stand-in for the game's SpawnAbility class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpawnAbility : MonoBehaviour
{
    private ItemDrop.ItemData m_weapon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetupAoe(Character owner, Vector3 velocity, Aoe aoe)
    {
    }
}
