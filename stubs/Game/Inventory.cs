// Stand-in for the game's Inventory class (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Inventory
{
    private List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private int m_width = 8;
    private int m_height = 4;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null) return false;
        // This stub accepts any non-null item with no capacity check, whereas the game's Inventory
        // returns false when no slot is free.
        m_inventory.Add(item);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        // The position is ignored here; the game's Inventory places the item at that grid slot.
        return AddItem(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool allowMerge)
    {
        // Amount, position and merging are all ignored here; the whole item is appended as it is.
        return AddItem(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName,
        Vector2i position, bool pickedUp, bool equipped, bool worldLevelBased)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (prefab == null) return null;
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_quality = quality;
        return AddItem(item) ? item : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData AddItem(int prefabHash, int stack, float durability, Vector2i pos, bool equipped, int quality,
        int variant, long crafterID, string crafterName, Dictionary<string, string> customData, int worldLevel,
        bool pickedUp, bool pickedUpRecently, bool loadingFromSave)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabHash) : null;
        return AddItem(prefab, stack, durability, pos, equipped, quality, variant, crafterID, crafterName, customData, worldLevel);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData AddItem(string name, int stack, float durability, Vector2i pos, bool equipped, int quality,
        int variant, long crafterID, string crafterName, Dictionary<string, string> customData, int worldLevel,
        bool pickedUp, bool pickedUpRecently, bool loadingFromSave)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        return AddItem(prefab, stack, durability, pos, equipped, quality, variant, crafterID, crafterName, customData, worldLevel);
    }

    private ItemDrop.ItemData AddItem(GameObject prefab, int stack, float durability, Vector2i pos, bool equipped, int quality,
        int variant, long crafterID, string crafterName, Dictionary<string, string> customData, int worldLevel)
    {
        if (prefab == null) return null;
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = stack;
        item.m_durability = durability;
        item.m_equipped = equipped;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_worldLevel = worldLevel;
        item.m_customData = customData;
        return AddItem(item, stack, pos.x, pos.y, true) ? item : null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        for (int i = m_inventory.Count - 1; i >= 0 && amount > 0; i--)
        {
            ItemDrop.ItemData item = m_inventory[i];
            if (item.m_shared.m_name != name || (itemQuality >= 0 && item.m_quality != itemQuality)) continue;
            int take = Mathf.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.RemoveAt(i);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || !m_inventory.Contains(item)) return false;
        item.m_stack -= amount;
        if (item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveItem(ItemDrop.ItemData item)
    {
        return m_inventory.Remove(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        return RemoveItem(item, 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetEmptySlots()
    {
        return m_width * m_height - m_inventory.Count;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_customData.Count);
            foreach (KeyValuePair<string, string> pair in item.m_customData)
            {
                pkg.Write(pair.Key);
                pkg.Write(pair.Value);
            }
            pkg.Write(item.m_worldLevel);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            var customData = new Dictionary<string, string>();
            for (int data = pkg.ReadInt(); data > 0; data--)
            {
                customData[pkg.ReadString()] = pkg.ReadString();
            }
            int worldLevel = pkg.ReadInt();
            if (name != "")
            {
                AddItem(name, stack, durability, default(Vector2i), equipped, quality, 0, 0L, "", customData, worldLevel, false, false, true);
            }
        }
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public void GetAllItems(string name, List<ItemDrop.ItemData> items)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name) items.Add(item);
        }
    }

    public ItemDrop.ItemData GetItem(string name) => m_inventory.Find(item => item.m_shared.m_name == name);

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        }
        return count;
    }

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);
}
