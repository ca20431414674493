// Stand-in for the game's Container class (the host game's assembly, not available here).
using UnityEngine;

public class Container : MonoBehaviour
{
    public DropTable m_defaultItems = new DropTable();

    private ZNetView m_nview;
    private Inventory m_inventory = new Inventory();

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public Inventory GetInventory() => m_inventory;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void AddDefaultItems()
    {
        foreach (ItemDrop.ItemData item in m_defaultItems.GetDropListItems())
        {
            m_inventory.AddItem(item);
        }
    }
}
