// Stand-in for the game's TreeBase class (the host game's assembly, not available here).
using UnityEngine;

public class TreeBase : MonoBehaviour
{
    private float m_health = 1f;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public DropTable m_dropWhenDestroyed = new DropTable();
    private GameObject m_logPrefab;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // This stub calls RPC_Damage directly with sender 0, unlike the game, which sends the hit
        // as an RPC through the object's network view.
        RPC_Damage(0L, hit);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RPC_Damage(long sender, HitData hit)
    {
        if (m_health <= 0f || hit.m_toolTier < m_minToolTier) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform, 1f, -1);
        m_health -= hit.m_damage.GetTotalDamage();
        if (m_health > 0f) return;
        m_destroyedEffect.Create(transform.position, transform.rotation, transform, 1f, -1);
        SpawnLog(hit.m_dir);
        foreach (GameObject drop in m_dropWhenDestroyed.GetDropList())
        {
            Object.Instantiate(drop, transform.position + Vector3.up, Quaternion.identity);
        }
        Object.Destroy(gameObject);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SpawnLog(Vector3 hitDir)
    {
        if (m_logPrefab != null)
        {
            Object.Instantiate(m_logPrefab, transform.position, transform.rotation);
        }
    }
}
