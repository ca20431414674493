// Stand-in for the game's ProximityState class (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class ProximityState : MonoBehaviour
{
    public bool m_playerOnly = true;
    public Animator m_animator;
    public EffectList m_movingAway = new EffectList();

    private List<Collider> m_near = new List<Collider>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Start()
    {
        if (m_animator != null) m_animator.SetBool("near", false);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnTriggerEnter(Collider other)
    {
        if (m_playerOnly && (other.GetComponent<Character>() == null || !other.GetComponent<Character>().IsPlayer())) return;
        if (m_near.Contains(other)) return;
        m_near.Add(other);
        if (m_animator != null) m_animator.SetBool("near", true);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void OnTriggerExit(Collider other)
    {
        m_near.Remove(other);
        if (m_near.Count == 0 && m_animator != null && m_animator.GetBool("near"))
        {
            m_animator.SetBool("near", false);
            m_movingAway.Create(transform.position, transform.rotation, null, 1f);
        }
    }
}
