// Stand-in for the game's SE_Cozy status effect (the host game's assembly, not available here).
using System.Runtime.CompilerServices;

public class SE_Cozy : SE_Stats
{
    public float m_delay = 10f;
    public string m_statusEffect = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Setup(Character character)
    {
        base.Setup(character);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_time > m_delay && m_character != null)
        {
            m_character.GetSEMan().AddStatusEffect(m_statusEffect.GetStableHashCode(), true);
        }
    }
}
