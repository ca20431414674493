// Stand-in for the game's Fireplace class (the host game's assembly, not available here).
using UnityEngine;

public class Fireplace : MonoBehaviour
{
    public float m_maxFuel = 10f;
    public float m_secPerFuel = 3f;
    public ItemDrop m_fuelItem;
    public GameObject m_enabledObject;
    public GameObject m_enabledObjectLow;
    public GameObject m_enabledObjectHigh;

    private ZNetView m_nview;
    private float m_lastUpdate;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || m_nview.GetZDO() == null) return;
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
        m_lastUpdate = Time.time;
        InvokeRepeating("UpdateFireplace", 0f, 2f);
    }

    private void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner()) return;
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
        if (Mathf.CeilToInt(fuel) >= m_maxFuel) return;
        m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Clamp(fuel + 1f, 0f, m_maxFuel));
        UpdateState();
    }

    private void UpdateFireplace()
    {
        if (!m_nview.IsValid()) return;
        float fuel = m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f);
        if (m_nview.IsOwner() && m_secPerFuel > 0f && fuel > 0f) m_nview.GetZDO().Set(ZDOVars.s_fuel, Mathf.Max(0f, fuel - (Time.time - m_lastUpdate) / m_secPerFuel));
        m_lastUpdate = Time.time;
        UpdateState();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || m_fuelItem == null || user == null) return false;
        Inventory inventory = user.GetInventory();
        string fuelName = m_fuelItem.m_itemData.m_shared.m_name;
        if (inventory == null || inventory.GetItem(fuelName) == null) return false;
        if (m_nview == null || !m_nview.IsValid() || m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) > m_maxFuel - 1f) return false;
        inventory.RemoveItem(fuelName, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_fuelItem == null || item == null || item.m_shared.m_name != m_fuelItem.m_itemData.m_shared.m_name) return false;
        if (m_nview == null || !m_nview.IsValid() || m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) > m_maxFuel - 1f) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdateState()
    {
        bool burning = m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, 0f) > 0f;
        // Only the main fire object is toggled in this stub; the game's Fireplace also switches
        // the low and high objects by fuel level.
        if (m_enabledObject != null) m_enabledObject.SetActive(burning);
    }
}
