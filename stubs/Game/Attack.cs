// Stand-in for the game's Attack class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

[System.Serializable]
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
    public float m_attackRange = 1.5f;
    public GameObject m_spawnOnHitTerrain;
    private Humanoid m_character;
    private ItemDrop.ItemData m_weapon;

    public ItemDrop.ItemData GetWeapon() => m_weapon;

    public Attack Clone() => (Attack)MemberwiseClone();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, Rigidbody body, ZSyncAnimation zanim, CharacterAnimEvent animEvent,
        VisEquipment visEquipment, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack,
        float attackDrawPercentage)
    {
        m_character = character;
        m_weapon = weapon;
        if (m_requiresReload && !character.IsWeaponLoaded()) return false;
        float stamina = GetAttackStamina();
        if (!character.HaveStamina(stamina)) return false;
        character.UseStamina(stamina);
        if (m_requiresReload) character.ResetLoadedWeapon();
        m_startEffect.Create(character.transform.position, Quaternion.identity, character.transform);
        return true;
    }

    /// <summary>
    /// This is empty in the stub, whereas the game's Attack.Update advances a running attack each
    /// frame and triggers its hit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(float dt)
    {
    }

    /// <summary>
    /// Returns the flat cost; the game's version lowers it with the wielder's weapon skill.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private float GetAttackStamina()
    {
        return m_attackStamina;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoMeleeAttack()
    {
        Transform origin = m_character.transform;
        m_triggerEffect.Create(origin.position, Quaternion.identity, origin);
        bool hitTerrain = false;
        Vector3 terrainPoint = Vector3.zero;
        foreach (Collider collider in Physics.OverlapSphere(origin.position, m_attackRange, -1))
        {
            GameObject target = collider.gameObject;
            if (target == m_character.gameObject) continue;
            if (target.GetComponent<Heightmap>() != null)
            {
                hitTerrain = true;
                terrainPoint = collider.transform.position;
                continue;
            }
            var hit = new HitData { m_damage = m_weapon.GetDamage(), m_point = collider.transform.position, m_dir = collider.transform.position - origin.position };
            hit.SetAttacker(m_character);
            target.GetComponentInParent<Destructible>()?.Damage(hit);
            target.GetComponentInParent<WearNTear>()?.Damage(hit);
            SpawnOnHit(target);
        }
        if (hitTerrain)
        {
            m_weapon.m_shared.m_hitTerrainEffect.Create(terrainPoint, Quaternion.identity);
            m_hitTerrainEffect.Create(terrainPoint, Quaternion.identity);
            if (m_spawnOnHitTerrain != null) SpawnOnHitTerrain(terrainPoint, m_spawnOnHitTerrain, m_character, m_weapon);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoAreaAttack()
    {
        m_triggerEffect.Create(m_character.transform.position, Quaternion.identity, m_character.transform);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ProjectileAttackTriggered()
    {
        m_triggerEffect.Create(m_character.transform.position, Quaternion.identity, m_character.transform);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnTrailStart()
    {
        m_trailStartEffect.Create(m_character.transform.position, Quaternion.identity, m_character.transform);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnOnHit(GameObject target)
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnOnHitTerrain(Vector3 hitPoint, GameObject prefab, Character character, ItemDrop.ItemData weapon)
    {
        Object.Instantiate(prefab, hitPoint, Quaternion.identity);
    }

    /// <summary>
    /// Always succeeds with no ammo here; the game's version looks up and consumes ammunition from
    /// the attacker's inventory.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = null;
        return true;
    }
}
