// Stand-in for the game's StatusEffect class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public float m_ttl;
    public string m_startMessage = "";
    public Character m_character;
    protected float m_time;

    public int NameHash() => name.GetStableHashCode();

    public float GetDuration() => m_time;

    public void ResetTime() => m_time = 0f;

    public StatusEffect Clone() => Instantiate(this);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Setup(Character character)
    {
        m_character = character;
        m_time = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }
}
