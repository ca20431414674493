// Stand-in for the game's SE_Shield status effect (the host game's assembly, not available here).
public class SE_Shield : StatusEffect
{
    public float m_ttlPerItemLevel;
}
