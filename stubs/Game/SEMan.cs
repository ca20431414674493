// Stand-in for the game's SEMan status effect manager (the host game's assembly, not available here).
using System.Collections.Generic;

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character)
    {
        m_character = character;
    }

    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Exists(se => se.NameHash() == nameHash);

    public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.Find(se => se.NameHash() == nameHash);

    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect active = GetStatusEffect(statusEffect.NameHash());
        if (active != null)
        {
            if (resetTime) active.ResetTime();
            return active;
        }
        StatusEffect clone = statusEffect.Clone();
        m_statusEffects.Add(clone);
        clone.Setup(m_character);
        return clone;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect existing = m_statusEffects.Find(se => se.NameHash() == nameHash);
        if (existing != null)
        {
            if (resetTime) existing.ResetTime();
            return existing;
        }
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        if (template == null) return null;
        StatusEffect statusEffect = template.Clone();
        m_statusEffects.Add(statusEffect);
        statusEffect.Setup(m_character);
        return statusEffect;
    }

    public void Update(float dt)
    {
        foreach (StatusEffect statusEffect in m_statusEffects.ToArray()) statusEffect.UpdateStatusEffect(dt);
    }
}
