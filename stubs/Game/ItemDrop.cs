// Stand-in for the game's ItemDrop class with its nested ItemData and SharedData (the host game's assembly, not available here).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    public bool m_autoPickup = true;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // A ZDO that already holds an item's data is that of a world loaded again.
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetInt(ZDOVars.s_stack) > 0)
        {
            LoadFromZDO(m_itemData, m_nview.GetZDO(), 0);
        }
    }

    private void Save()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            SaveToZDO(m_itemData, m_nview.GetZDO());
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        ItemDrop drop = Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.Save();
        return drop;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanPickup(bool autoPickupDelay = true)
    {
        return !autoPickupDelay || m_autoPickup;
    }

    /// <summary>
    /// Empty in this stub; the game's ItemDrop asks for ownership of the item's ZDO here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RequestOwn()
    {
    }

    public static void SaveToZDO(ItemData itemData, ZDO zdo)
    {
        zdo.Set(ZDOVars.s_stack, itemData.m_stack);
        zdo.Set(ZDOVars.s_durability, itemData.m_durability);
        zdo.Set(ZDOVars.s_quality, itemData.m_quality);
        zdo.Set(ZDOVars.s_variant, itemData.m_variant);
        zdo.Set(ZDOVars.s_crafterID, itemData.m_crafterID);
        zdo.Set(ZDOVars.s_crafterName, itemData.m_crafterName);
        zdo.Set(ZDOVars.s_dataCount, itemData.m_customData.Count);
        int index = 0;
        foreach (KeyValuePair<string, string> pair in itemData.m_customData)
        {
            zdo.Set("data_" + index, pair.Key);
            zdo.Set("data__" + index, pair.Value);
            index++;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LoadFromZDO(ItemData itemData, ZDO zdo, int version)
    {
        itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, itemData.m_stack);
        itemData.m_durability = zdo.GetFloat(ZDOVars.s_durability, itemData.m_durability);
        itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, itemData.m_quality);
        itemData.m_variant = zdo.GetInt(ZDOVars.s_variant, itemData.m_variant);
        itemData.m_crafterID = zdo.GetLong(ZDOVars.s_crafterID, itemData.m_crafterID);
        itemData.m_crafterName = zdo.GetString(ZDOVars.s_crafterName, itemData.m_crafterName);
        itemData.m_customData = new Dictionary<string, string>();
        int count = zdo.GetInt(ZDOVars.s_dataCount);
        for (int i = 0; i < count; i++)
        {
            itemData.m_customData[zdo.GetString("data_" + i)] = zdo.GetString("data__" + i);
        }
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_worldLevel;
        public bool m_equipped;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = "";
        public GameObject m_dropPrefab;
        public SharedData m_shared = new SharedData();
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);

        /// <summary>
        /// worldLevel is ignored in this stub, as in GetArmor, while the game adds a world-level
        /// bonus.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HitData.DamageTypes GetDamage(int quality, float worldLevel)
        {
            HitData.DamageTypes damages = m_shared.m_damages;
            damages.Add(m_shared.m_damagesPerLevel, Mathf.Max(0, quality - 1));
            return damages;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetBaseBlockPower(int quality)
        {
            return m_shared.m_blockPower + Mathf.Max(0, quality - 1) * m_shared.m_blockPowerPerLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetArmor(int quality, float worldLevel)
        {
            return m_shared.m_armor + Mathf.Max(0, quality - 1) * m_shared.m_armorPerLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetDrawStaminaDrain()
        {
            return m_shared.m_attack != null ? m_shared.m_attack.m_drawStaminaDrain : 0f;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1, bool appending = false)
        {
            SharedData shared = item.m_shared;
            string text = shared.m_description;
            if (shared.m_maxQuality > 1)
                text += "\n$item_quality: <color=orange>" + qualityLevel + "</color>";
            if (shared.m_useDurability)
            {
                float max = shared.m_maxDurability + Mathf.Max(0, qualityLevel - 1) * shared.m_durabilityPerLevel;
                text += "\n$item_durability: <color=orange>" + Mathf.CeilToInt(item.m_durability) + "/" + Mathf.CeilToInt(max) + "</color>";
            }
            if (shared.m_attack != null && shared.m_attack.m_attackStamina > 0f)
                text += "\n$item_staminause: <color=orange>" + shared.m_attack.m_attackStamina + "</color>";
            if (shared.m_attack != null && shared.m_attack.m_drawStaminaDrain > 0f)
                text += "\n$item_staminahold: <color=orange>" + shared.m_attack.m_drawStaminaDrain + "</color>";
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStatusEffectTooltip(int quality, float skillLevel)
        {
            StatusEffect effect = m_shared.m_attackStatusEffect;
            if (effect == null) return "";
            // Timed spell effects last their per-level time for each level.
            float perLevel = effect is SE_Shield shield ? shield.m_ttlPerItemLevel : effect is SE_React react ? react.m_ttlPerItemLevel : 0f;
            float duration = perLevel > 0f ? perLevel * quality : effect.m_ttl;
            return effect.name + ": level <color=orange>" + quality + "</color>, skill <color=orange>" + Mathf.FloorToInt(skillLevel)
                + "</color>, <color=orange>" + duration + "s</color>";
        }

        public enum ItemType
        {
            None,
            Material,
            Consumable,
            OneHandedWeapon,
            Bow,
            Shield,
            Helmet,
            Chest,
            Ammo,
            Customization,
            Legs,
            Hands,
            Trophy,
            TwoHandedWeapon,
            Torch,
            Misc,
            Shoulder,
            Utility,
            Tool,
            Attach_Atgeir,
            Fish,
            TwoHandedWeaponLeft,
            AmmoNonEquipable,
            Trinket,
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_armor;
            public float m_armorPerLevel;
            public float m_blockPower;
            public float m_blockPowerPerLevel;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public PieceTable m_buildPieces;
            public float m_food;
            public float m_foodRegen;
            public bool m_isDrink;
            public StatusEffect m_consumeStatusEffect;
            public float m_attackForce = 30f;
            public EffectList m_startEffect = new EffectList();
            public EffectList m_triggerEffect = new EffectList();
            public EffectList m_trailStartEffect = new EffectList();
            public EffectList m_hitTerrainEffect = new EffectList();
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public StatusEffect m_attackStatusEffect;
        }
    }
}
