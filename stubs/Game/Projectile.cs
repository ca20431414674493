// Stand-in for the game's Projectile class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public bool m_respawnItemOnHit;
    public ItemDrop.ItemData m_spawnItem;
    public GameObject m_spawnOnHit;
    private Character m_owner;
    private ItemDrop.ItemData m_weapon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
    }

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_weapon = item;
        if (m_respawnItemOnHit) m_spawnItem = item;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        SpawnOnHit(collider != null ? collider.gameObject : null, collider, normal);
        Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SpawnOnHit(GameObject go, Collider collider, Vector3 normal)
    {
        if (m_respawnItemOnHit && m_spawnItem != null)
        {
            ItemDrop.DropItem(m_spawnItem, 0, transform.position, transform.rotation);
        }
        if (m_spawnOnHit != null)
        {
            Instantiate(m_spawnOnHit, transform.position, Quaternion.identity);
        }
    }
}
