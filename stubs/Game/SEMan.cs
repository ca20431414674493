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
}
