// Stand-in for the game's EggGrow class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// This stub only records the start time and toggles visuals; the game's EggGrow also hatches the
/// egg after its grow time.
/// </summary>
public class EggGrow : MonoBehaviour
{
    public float m_updateInterval = 5f;
    public bool m_requireNearbyFire = true;
    public GameObject m_growingObject;
    public GameObject m_notGrowingObject;
    private ItemDrop m_item;
    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_nview = GetComponent<ZNetView>();
        m_item = GetComponent<ItemDrop>();
        InvokeRepeating("GrowUpdate", m_updateInterval, m_updateInterval);
    }

    private bool CanGrow()
    {
        return !m_requireNearbyFire || EffectArea.IsPointInsideArea(transform.position, EffectArea.Type.Heat, 0.5f) != null;
    }

    private void GrowUpdate()
    {
        if (!m_nview.IsValid()) return;
        float grow = m_nview.GetZDO().GetFloat(ZDOVars.s_growStart);
        if (!CanGrow()) grow = 0f;
        else if (grow <= 0f) grow = Time.time;
        m_nview.GetZDO().Set(ZDOVars.s_growStart, grow);
        UpdateEffects(grow);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEffects(float grow)
    {
        if (m_growingObject != null) m_growingObject.SetActive(grow > 0f);
        if (m_notGrowingObject != null) m_notGrowingObject.SetActive(grow <= 0f);
    }
}
