// Stand-in for the game's WearNTear class (the host game's assembly, not available here).
using System.Collections.Generic;
using UnityEngine;

public class WearNTear : MonoBehaviour
{
    /// <summary>
    /// Support limits and losses are fixed here for every piece, unlike the game, where they come
    /// from the piece's material type.
    /// </summary>
    private const float c_maxSupport = 100f;
    private const float c_verticalLoss = 10f;
    private const float c_horizontalLoss = 25f;
    private static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public bool m_supports = true;
    private float m_health = 100f;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();

    private float m_support = c_maxSupport;

    private void Awake()
    {
        s_allInstances.Add(this);
    }

    private void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        if (m_health <= 0f || hit.m_damage.GetTotalDamage() <= 0f || hit.m_toolTier < m_minToolTier) return;
        m_hitEffect.Create(hit.m_point, Quaternion.identity, transform, 1f, -1);
        m_health -= hit.m_damage.GetTotalDamage();
        if (m_health <= 0f) Destroy(hit, false);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Destroy(HitData hitData, bool blockDrop)
    {
        m_health = 0f;
        Piece piece = GetComponent<Piece>();
        if (piece != null && !blockDrop) piece.DropResources();
        m_destroyedEffect.Create(transform.position, transform.rotation, null, 1f, -1);
        Object.Destroy(gameObject);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdateSupport()
    {
        float best = transform.position.y <= 0.5f ? c_maxSupport : 0f;
        foreach (WearNTear other in s_allInstances)
        {
            if (other == this || (other.transform.position - transform.position).sqrMagnitude > 4f) continue;
            bool below = other.transform.position.y < transform.position.y;
            if (below && other.m_supports) best = Mathf.Max(best, other.m_support - c_verticalLoss);
            else if (!below && other.m_supports) best = Mathf.Max(best, other.m_support - c_horizontalLoss);
        }
        m_support = best;
        if (m_support <= 0f) Destroy(null, false);
    }
}
