// Stand-in for the game's SE_React status effect (the host game's assembly, not available here).
using UnityEngine;

public class SE_React : StatusEffect
{
    public float m_ttlPerItemLevel;
    public GameObject m_spawnObj;
    public HitData.DamageTypes m_damagePerLevel;
}
