// Stand-in for the game's InventoryGrid item slot grid (the host game's assembly, not available here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class InventoryGrid : MonoBehaviour
{
    private class Element
    {
        public GameObject m_go;
        public TMP_Text m_quality;
    }

    public GameObject m_elementPrefab;
    public RectTransform m_gridRoot;

    private Inventory m_inventory;
    private readonly List<Element> m_elements = new List<Element>();

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        List<ItemDrop.ItemData> items = m_inventory != null ? m_inventory.GetAllItems() : new List<ItemDrop.ItemData>();
        while (m_elements.Count < items.Count)
        {
            GameObject go = m_elementPrefab != null ? Instantiate(m_elementPrefab, m_gridRoot) : new GameObject("element", typeof(RectTransform));
            m_elements.Add(new Element { m_go = go, m_quality = go.transform.Find("quality")?.GetComponent<TMP_Text>() });
        }
        // Elements follow list order here and show only quality; the game's grid places each item
        // at its own grid position.
        for (int i = 0; i < m_elements.Count; i++)
        {
            Element element = m_elements[i];
            element.m_go.SetActive(i < items.Count);
            if (i < items.Count && element.m_quality != null)
            {
                ItemDrop.ItemData item = items[i];
                element.m_quality.text = item.m_quality.ToString();
            }
        }
    }
}
