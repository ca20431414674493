// Stand-in for the game's TreeLog class (the host game's assembly, not available here).
using UnityEngine;

public class TreeLog : MonoBehaviour
{
    private float m_health = 1f;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public DropTable m_dropWhenDestroyed = new DropTable();
    public GameObject m_subLogPrefab;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        // Damage is applied here at once, unlike the game, which routes the hit as an RPC through
        // the object's network view.
        if (m_health <= 0f || hit.m_toolTier < m_minToolTier) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform, 1f, -1);
        m_health -= hit.m_damage.GetTotalDamage();
        if (m_health <= 0f) Destroy(hit);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Destroy(HitData hitData)
    {
        m_destroyedEffect.Create(transform.position, transform.rotation, transform, 1f, -1);
        foreach (GameObject drop in m_dropWhenDestroyed.GetDropList())
        {
            Object.Instantiate(drop, transform.position + Vector3.up, Quaternion.identity);
        }
        if (m_subLogPrefab != null)
        {
            Object.Instantiate(m_subLogPrefab, transform.position, transform.rotation);
        }
        Object.Destroy(gameObject);
    }
}
