// Stand-in for the game's CookingStation class (the host game's assembly, not available here).
using UnityEngine;

public class CookingStation : MonoBehaviour
{
    public ItemDrop m_fuelItem;

    private ItemDrop.ItemData m_cooking;
    private int m_fuel;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool OnUseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null || m_cooking != null) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_cooking = item;
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool OnAddFuelSwitch(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_fuelItem == null || user.GetInventory().GetItem(m_fuelItem.m_itemData.m_shared.m_name) == null) return false;
        user.GetInventory().RemoveItem(m_fuelItem.m_itemData.m_shared.m_name, 1);
        m_fuel++;
        return true;
    }
}
