// Stand-in for the game's DropTable class (the host game's assembly, not available here).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DropTable
{
    [Serializable]
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<GameObject> GetDropList()
    {
        List<GameObject> result = new List<GameObject>();
        if (m_drops.Count == 0 || UnityEngine.Random.value > m_dropChance) return result;
        int amount = UnityEngine.Random.Range(m_dropMin, m_dropMax + 1);
        for (int i = 0; i < amount; i++)
        {
            DropData drop = PickDrop();
            int stack = Math.Max(1, UnityEngine.Random.Range(drop.m_stackMin, drop.m_stackMax + 1));
            for (int j = 0; j < stack; j++) result.Add(drop.m_item);
        }
        return result;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<ItemDrop.ItemData> GetDropListItems()
    {
        List<ItemDrop.ItemData> result = new List<ItemDrop.ItemData>();
        if (m_drops.Count == 0 || UnityEngine.Random.value > m_dropChance) return result;
        int amount = UnityEngine.Random.Range(m_dropMin, m_dropMax + 1);
        for (int i = 0; i < amount; i++)
        {
            DropData drop = PickDrop();
            ItemDrop itemDrop = drop.m_item != null ? drop.m_item.GetComponent<ItemDrop>() : null;
            if (itemDrop == null) continue;
            ItemDrop.ItemData item = itemDrop.m_itemData.Clone();
            item.m_dropPrefab = drop.m_item;
            item.m_stack = Math.Max(1, UnityEngine.Random.Range(drop.m_stackMin, drop.m_stackMax + 1));
            result.Add(item);
        }
        return result;
    }

    private DropData PickDrop()
    {
        float total = 0f;
        foreach (DropData drop in m_drops) total += drop.m_weight;
        float roll = UnityEngine.Random.Range(0f, total);
        foreach (DropData drop in m_drops)
        {
            roll -= drop.m_weight;
            if (roll <= 0f) return drop;
        }
        return m_drops[m_drops.Count - 1];
    }
}
