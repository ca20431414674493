// Stand-in for the game's BaseAI class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    public EffectList m_idleSound = new EffectList();
    public EffectList m_alertedEffects = new EffectList();
    protected bool m_alerted;

    public bool IsAlerted() => m_alerted;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void DoIdleSound()
    {
        m_idleSound.Create(transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void SetAlerted(bool alert)
    {
        if (m_alerted == alert) return;
        m_alerted = alert;
        if (alert)
        {
            m_alertedEffects.Create(transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void OnDestroy()
    {
    }
}
