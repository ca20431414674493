// Stand-in for the game's Destructible class (the host game's assembly, not available here).
using UnityEngine;

public class Destructible : MonoBehaviour
{
    private float m_health = 1f;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_spawnWhenDestroyed;
    public System.Action m_onDestroyed;

    private bool m_destroyed;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_destroyed || hit.m_damage.GetTotalDamage() <= 0f || hit.m_toolTier < m_minToolTier) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform, 1f, -1);
        if (DamageText.instance != null) DamageText.instance.ShowText(hit.m_point, hit.m_damage.GetTotalDamage());
        m_health -= hit.m_damage.GetTotalDamage();
        if (m_health <= 0f) Destroy(hit);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Destroy(HitData hit)
    {
        m_destroyed = true;
        m_destroyedEffect.Create(transform.position, transform.rotation, null, 1f, -1);
        m_onDestroyed?.Invoke();
        if (m_spawnWhenDestroyed != null)
        {
            Object.Instantiate(m_spawnWhenDestroyed, transform.position, transform.rotation);
        }
        Object.Destroy(gameObject);
    }
}
