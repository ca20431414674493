// Stand-in for the game's SE_Stats status effect (the host game's assembly, not available here).
using System.Runtime.CompilerServices;

public class SE_Stats : StatusEffect
{
    public float m_windMovementModifier;
    public float m_windRunStaminaModifier;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ModifySpeed(float baseSpeed, ref float speed)
    {
        speed *= 1f + m_windMovementModifier;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain)
    {
        drain *= 1f + m_windRunStaminaModifier;
    }
}
