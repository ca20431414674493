// Stand-in for the game's Smelter class (the host game's assembly, not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

public class Smelter : MonoBehaviour
{
    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public ItemDrop m_fuelItem;

    private int m_queuedOre;
    private int m_fuel;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool OnAddOre(Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null || !m_conversion.Exists(c => c.m_from != null && c.m_from.m_itemData.m_shared.m_name == item.m_shared.m_name)) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_queuedOre++;
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private bool OnAddFuel(Humanoid user, ItemDrop.ItemData item)
    {
        if (m_fuelItem == null || item == null || item.m_shared.m_name != m_fuelItem.m_itemData.m_shared.m_name) return false;
        user.GetInventory().RemoveItem(item, 1);
        m_fuel++;
        return true;
    }
}
