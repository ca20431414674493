// Stand-in for the game's Character class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 10f;
    protected ZNetView m_nview;
    protected SEMan m_seman;
    private int m_cachedAnimHashFrame;
    private int m_level = 1;
    private bool m_tamed;
    private float m_maxHealth;
    private float m_currentHealth;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_seman = new SEMan(this);
        m_maxHealth = m_health * m_level;
        m_currentHealth = m_maxHealth;
    }

    public virtual bool IsPlayer() => false;

    public bool IsDead() => m_currentHealth <= 0f;

    public int GetLevel() => m_level;

    public void SetLevel(int level) => m_level = level;

    public bool IsTamed() => m_tamed;

    public void SetTamed(bool tamed) => m_tamed = tamed;

    public float GetHealth() => m_currentHealth;

    public float GetMaxHealth() => m_maxHealth;

    public float GetMaxHealthBase() => m_health;

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        m_currentHealth = Mathf.Min(m_currentHealth, health);
    }

    public SEMan GetSEMan() => m_seman;

    public virtual string GetHoverName() => name;

    public Vector3 GetCenterPoint() => transform.position + Vector3.up;

    public bool InInterior() => transform.position.y > 3000f;

    public virtual void UseStamina(float stamina)
    {
    }

    public virtual bool HaveStamina(float amount = 0f) => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void ApplyDamage(HitData hit)
    {
        m_currentHealth = Mathf.Max(0f, m_currentHealth - hit.m_damage.GetTotalDamage());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddFireDamage(float damage)
    {
        m_currentHealth = Mathf.Max(0f, m_currentHealth - damage);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyPushback(Vector3 dir, float pushForce)
    {
        transform.position += dir.normalized * pushForce * 0.01f;
    }
}
