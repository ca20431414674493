// Stand-in for the game's ArmorStand class (the host game's assembly, not available here): a stand whose slots hold items, kept in its ZDO as "<slot>_..." keys.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArmorStand : MonoBehaviour
{
    [Serializable]
    public class ArmorStandSlot
    {
        public string m_visualName = "";
    }

    public List<ArmorStandSlot> m_slots = new List<ArmorStandSlot>();
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    /// Puts the item on the first free slot; an item marked "cheated" leaves its mark on the slot.
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        int index = m_slots.FindIndex(slot => slot.m_visualName == "");
        if (index < 0 || !m_nview.IsValid() || !user.GetInventory().RemoveItem(item))
            return false;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(index + "_item", item.m_shared.m_name);
        if (item.m_customData.ContainsKey("cheated"))
            zdo.Set(index + "_cheated", true);
        m_slots[index].m_visualName = item.m_shared.m_name;
        return true;
    }
}
