// Stand-in for the game's Attack class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Attack
{
    public float m_attackStamina = 20f;
    public float m_drawStaminaDrain;
    public float m_forceMultiplier = 1f;
    public bool m_pickaxeSpecial;
    public bool m_requiresReload;
    public float m_reloadEitrDrain;
    public EffectList m_startEffect = new EffectList();
    public EffectList m_triggerEffect = new EffectList();
    public EffectList m_trailStartEffect = new EffectList();
    public EffectList m_hitTerrainEffect = new EffectList();
    private Humanoid m_character;
    private ItemDrop.ItemData m_weapon;

    public ItemDrop.ItemData GetWeapon() => m_weapon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, Rigidbody body, ZSyncAnimation zanim, CharacterAnimEvent animEvent,
        VisEquipment visEquipment, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack,
        float attackDrawPercentage)
    {
        m_character = character;
        m_weapon = weapon;
        float stamina = GetAttackStamina();
        if (!character.HaveStamina(stamina)) return false;
        character.UseStamina(stamina);
        m_startEffect.Create(character.transform.position, Quaternion.identity, character.transform);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(float dt)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private float GetAttackStamina()
    {
        return m_attackStamina;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoMeleeAttack()
    {
        m_triggerEffect.Create(m_character.transform.position, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoAreaAttack()
    {
        m_triggerEffect.Create(m_character.transform.position, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProjectileAttackTriggered()
    {
        m_triggerEffect.Create(m_character.transform.position, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTrailStart()
    {
        m_trailStartEffect.Create(m_character.transform.position, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnOnHit(GameObject target)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnOnHitTerrain(Vector3 hitPoint, GameObject prefab, Character character, ItemDrop.ItemData weapon)
    {
        m_hitTerrainEffect.Create(hitPoint, Quaternion.identity);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = null;
        return true;
    }
}
