// Stand-in for the game's SE_Stats status effect (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class SE_Stats : StatusEffect
{
    public float m_windMovementModifier;
    public float m_windRunStaminaModifier;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        speed *= 1f + TailwindFactor(dir) * m_windMovementModifier;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain, Vector3 dir)
    {
        drain *= 1f + TailwindFactor(dir) * m_windRunStaminaModifier;
    }

    // Wind at the back gives +intensity, a headwind -intensity.
    private static float TailwindFactor(Vector3 dir)
    {
        EnvMan env = EnvMan.instance;
        return env != null ? Vector3.Dot(dir.normalized, env.GetWindDir()) * env.GetWindIntensity() : 0f;
    }
}
