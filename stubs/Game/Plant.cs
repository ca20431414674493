// Stand-in for the game's Plant class (the host game's assembly, not available here).
using UnityEngine;

public class Plant : MonoBehaviour
{
    public enum Status { Healthy, NoSun, NotEnoughSpace, WrongBiome, TooHot, TooCold }

    public float m_growTime = 10f;
    public float m_growTimeMax = 10f;

    /// <summary>
    /// Never updated in this stub, so it always stays Healthy; the game checks sun, space and
    /// biome.
    /// </summary>
    private Status m_status;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetLong(ZDOVars.s_plantTime, 0L) == 0L)
        {
            m_nview.GetZDO().Set(ZDOVars.s_plantTime, ZNet.instance.GetTime().Ticks);
        }
    }

    public Status GetStatus()
    {
        return m_status;
    }

    /// <summary>
    /// Always the midpoint in this stub (10 and 20 give 15), while the game picks a time in that
    /// range for each plant.
    /// </summary>
    private float GetGrowTime()
    {
        return Mathf.Lerp(m_growTime, m_growTimeMax, 0.5f);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string name = Utils.GetPrefabName(gameObject);
        return m_status == Status.Healthy ? name : name + " (" + m_status + ")";
    }
}
