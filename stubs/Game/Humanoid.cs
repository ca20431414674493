// Stand-in for the game's Humanoid class (the host game's assembly, not available here).
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : Character
{
    protected Inventory m_inventory = new Inventory();
    protected ItemDrop.ItemData m_rightItem;
    private float m_useItemTime;
    private ItemDrop.ItemData.SharedData m_useItemVisual;

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;

    protected ItemDrop.ItemData GetRightItem() => m_rightItem;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item)) return false;
        if (m_rightItem != null) UnequipItem(m_rightItem, false);
        // Every item goes to the right-hand slot in this stub; the game's Humanoid picks the hand
        // or armor slot by item type.
        m_rightItem = item;
        item.m_equipped = true;
        SetPlaceMode(item.m_shared.m_buildPieces);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || item != m_rightItem) return;
        m_rightItem = null;
        item.m_equipped = false;
        SetPlaceMode(null);
        ResetLoadedWeapon();
    }

    protected virtual void SetPlaceMode(PieceTable buildPieces)
    {
    }

    public virtual bool IsWeaponLoaded() => false;

    public virtual void ResetLoadedWeapon()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        ItemDrop.ItemData weapon = m_rightItem;
        if (weapon == null) return false;
        Attack attack = (secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack)?.Clone();
        return attack != null && attack.Start(this, null, null, null, null, weapon, null, 0f, 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
        if (drop == null || !drop.CanPickup(autoPickupDelay)) return false;
        if (!m_inventory.AddItem(drop.m_itemData)) return false;
        Destroy(go);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) return;
        if (!ConsumeItem(inventory ?? m_inventory, item)) return;
        GetComponentInChildren<Animator>()?.SetTrigger("eat");
        SetUseHandVisual(item.m_dropPrefab, 2f);
    }

    public virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        return inventory.RemoveOneItem(item);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SetUseHandVisual(GameObject obj, float seconds)
    {
        ItemDrop drop = obj != null ? obj.GetComponent<ItemDrop>() : null;
        m_useItemVisual = drop != null ? drop.m_itemData.m_shared : null;
        m_useItemTime = seconds;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateUseVisual(float dt)
    {
        if (m_useItemTime <= 0f) return;
        m_useItemTime -= dt;
        if (m_useItemTime <= 0f) m_useItemVisual = null;
    }
}
