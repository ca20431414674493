/*
 * Holds a fixed lookup from item prefab name to refinement data, built once by the static field
 * initializer before the table is first read. Build fills one case-sensitive dictionary from five
 * builder methods for weapons, armour, shields, capes and staves. It then adds alias keys for
 * weapon variants that point at the very same RefinementItem object as their base weapon. Item,
 * Gear, Staff and Band only forward their arguments to the RefinementItem and RefinementBand
 * constructors, filling in fixed defaults for the kinds that carry no damage or block data. No
 * member writes to the dictionary after Build returns, so callers only read it, through TryGet,
 * Count and Prefabs.
 */
using System;
using System.Collections.Generic;

namespace FenvoBex.ForgeRefinement
{
    /// <summary>
    /// Refinement bands for weapons, armour, shields, capes and staves, keyed by prefab name.
    /// Weapon variants share the bands of their base weapon.
    /// </summary>
    internal static class RefinementTables
    {
        /// <summary>
        /// Assigned exactly once from Build as the type initializes. Build relies on Dictionary.Add
        /// and on the indexer, so a repeated prefab name, or a variant row naming a base that is
        /// not in the table, throws during type initialization. The runtime then reports
        /// TypeInitializationException on that access and on every later access to any member of
        /// RefinementTables, not just on lookups of the offending name. When editing the tables,
        /// keep every key unique across all five category builders and the variant rows, and keep
        /// every variant's base present.
        /// </summary>
        private static readonly Dictionary<string, RefinementItem> s_items = Build();

        /// <summary>
        /// Counts keys, not distinct items: each variant alias is its own key but shares its base
        /// weapon's object. For example, SwordNiedhogg and its three rows SwordNiedhoggBlood,
        /// SwordNiedhoggLightning and SwordNiedhoggNature add four to Count while contributing a
        /// single RefinementItem. The value cannot change once initialization completes, since no
        /// member adds or removes keys afterwards, so it can be read once and cached by a caller if
        /// needed.
        /// </summary>
        public static int Count { get { return s_items.Count; } }

        /// <summary>
        /// Looks up the refinement data for a prefab name by exact ordinal match. It returns false,
        /// with item set to null, for a null name, an unknown name, or a name that differs only in
        /// letter case, such as "swordbronze" against the "SwordBronze" key. For a variant alias
        /// the result is the base weapon's own object: TryGet("AxeGold_FrostFire", out x) yields
        /// the AxeGold entry with tier 7, value 206 and a single tier-7 band running 210, 214, 217,
        /// 221.
        /// </summary>
        public static bool TryGet(string prefab, out RefinementItem item)
        {
            // Assigned up front because an out parameter must be set on every return path, and the
            // null-prefab path below never reaches TryGetValue, which would otherwise be the only
            // thing writing item.
            item = null;
            // The null test comes first and short-circuits, since Dictionary.TryGetValue throws
            // ArgumentNullException for a null key. When the name is present, TryGetValue fills
            // item with the stored object. When it is absent, TryGetValue writes the default,
            // null, so a false result leaves item null on both failing paths and callers can rely
            // on the returned bool alone.
            return prefab != null && s_items.TryGetValue(prefab, out item);
        }

        /// <summary>
        /// Exposes the dictionary's live key collection directly, holding every base prefab name
        /// plus every variant alias. Dictionary does not define an enumeration order, so a caller
        /// that needs a stable listing has to sort the names itself. No member modifies the
        /// dictionary after Build, so enumerating these keys never runs into a collection-modified
        /// error caused by this class.
        /// </summary>
        public static IEnumerable<string> Prefabs { get { return s_items.Keys; } }

        /// <summary>
        /// Assembles the full table in one pass. The five category builders add one key per item
        /// under the item's own Prefab, and only after all of them have run does the variant loop
        /// add aliases. Order matters for the aliases alone, because each alias resolves its base
        /// through the indexer and the base must already be present. The category calls could be
        /// reordered among themselves without changing the result, since each goes through the same
        /// duplicate-rejecting Add.
        /// </summary>
        private static Dictionary<string, RefinementItem> Build()
        {
            // Ordinal comparison matches names character by character, with no case folding and no
            // culture rules, so keys must be passed exactly as written in the tables. Several
            // names use irregular casing. For example, "ArmorDeepNorthHeavylegs" and
            // "ArmorDeepNorthMediumlegs" end in a lower-case "legs", while
            // "ArmorDeepNorthHeavyChest" keeps a capital C, so a lookup of
            // "ArmorDeepNorthHeavyLegs" misses.
            var table = new Dictionary<string, RefinementItem>(StringComparer.Ordinal);
            // Weapons are added before the variant loop further down. That loop looks up bases
            // such as "SwordGold" with the indexer and would throw KeyNotFoundException if this
            // call moved after it. Every weapon name also has to stay distinct from every armour,
            // shield, cape and staff name, since they all share one key space.
            Add(table, CreateWeapons());
            // Armour entries carry no damage shares and no base block value. They come from Gear,
            // so each gets block 0 and default(DamageShares). A helmet, a chest and a legs piece
            // of one set are separate keys with their own band lists, even where their values
            // match.
            Add(table, CreateArmor());
            // Shields also come from Gear, so the same zero block and default shares apply. Their
            // band numbers live in the values arrays, and their band idols use the Armor names,
            // for example "Upgrader4Armor", not the Weapon ones.
            Add(table, CreateShields());
            // Capes hold one band each, at the cape's own tier, unlike weapons and armour, whose
            // first band sits one tier above the item. For example, CapeWolf has tier 3 and its
            // only band also has tier 3.
            Add(table, CreateCapes());
            // Staves go through Staff, which fixes the kind to RefinementKind.Staff, adds a
            // StaffEffect and wraps its single band in a one-element array.
            Add(table, CreateStaves());
            // Rows of (alias, base name) pairs. Each alias becomes an extra key pointing at the
            // base weapon's object rather than a new RefinementItem, so editing a base entry in
            // CreateWeapons changes what every alias of it reports.
            string[,] variants = WeaponVariants();
            // GetLength(0) is the number of rows. variants.Length would count every cell, twice
            // the row count here, and the loop would then index past the last row.
            for (int i = 0; i < variants.GetLength(0); i++)
            {
                // Column 1 is resolved through the indexer, which throws KeyNotFoundException if
                // the base is not in the table. Column 0 is inserted with Add, which throws if
                // that alias already exists, whether as a base name or as an earlier row. Every
                // base named in the rows is a CreateWeapons entry, so row order does not matter.
                // Example: the row ("BowAshlandsStorm", "BowAshlands") stores the BowAshlands
                // object, so lookups of either name report tier 6, value 94 and one tier-7 band of
                // 104, 114, 123, 133.
                table.Add(variants[i, 0], table[variants[i, 1]]);
            }
            // Returned to the s_items initializer; the dictionary is not touched again after this
            // point.
            return table;
        }

        /// <summary>
        /// Inserts each item under the key returned by its own Prefab property. Dictionary.Add
        /// throws ArgumentException for a key that is already present and ArgumentNullException for
        /// a null key. Either exception escapes Build before s_items is assigned, so a half-filled
        /// table is never visible to callers; the type fails to initialize instead.
        /// </summary>
        private static void Add(Dictionary<string, RefinementItem> table, RefinementItem[] items)
        {
            // Items are inserted in array order. Because Add rejects duplicates instead of
            // overwriting them, an earlier entry can never be silently replaced by a later one
            // that has the same name.
            foreach (RefinementItem item in items)
            {
                // The key is read from the item rather than passed separately, so each base
                // entry's key matches its Prefab at insertion. Only variant aliases end up with
                // keys that differ from the stored object's Prefab.
                table.Add(item.Prefab, item);
            }
        }

        // ---- builders ----------------------------------------------------------------

        private static RefinementItem Item(
            string prefab, RefinementKind kind, int tier, int maxQuality, float value,
            float block, DamageShares shares, params RefinementBand[] bands)
        {
            // Full builder for weapons: forwards every argument, in order, to the RefinementItem
            // constructor, with the trailing bands collected by params. For SwordBronze that is
            // prefab "SwordBronze", kind Melee, tier 1, maxQuality 4, value 53, block 12, its
            // DamageShares and six bands for tiers 2 through 7, kept in the order written. The
            // DamageShares here hold one or two non-zero numbers, and the Gold-named weapons pass
            // larger ones than their siblings, for example 10 for SwordGold against 6 for
            // SwordBronze.
            return new RefinementItem(prefab, kind, tier, maxQuality, value, block, shares, bands);
        }

        /// <summary>
        /// Builder for kinds that have no damage split and no base block number, used for armour,
        /// shields and capes. Callers pass only prefab, kind, tier, maxQuality, value and the
        /// bands.
        /// </summary>
        private static RefinementItem Gear(
            string prefab, RefinementKind kind, int tier, int maxQuality, float value,
            params RefinementBand[] bands)
        {
            // Fills block with 0f and shares with default(DamageShares), then calls the same
            // eight-argument RefinementItem constructor that Item uses. A Gear entry is therefore
            // equivalent to an Item entry written with those two arguments.
            return new RefinementItem(prefab, kind, tier, maxQuality, value, 0f, default(DamageShares), bands);
        }

        /// <summary>
        /// Builder for staves: takes a StaffEffect and exactly one band, and has no kind, block or
        /// shares parameters because those are fixed below.
        /// </summary>
        private static RefinementItem Staff(
            string prefab, int tier, int maxQuality, StaffEffect effect, float value, RefinementBand band)
        {
            // Uses a different RefinementItem constructor overload, which takes the StaffEffect
            // between shares and bands. The kind is always RefinementKind.Staff, block is 0f and
            // shares is default(DamageShares). The single band is wrapped in a new one-element
            // array, so every staff entry ends up with exactly one band.
            return new RefinementItem(
                prefab, RefinementKind.Staff, tier, maxQuality, value,
                0f, default(DamageShares), effect, new[] { band });
        }

        /// <summary>
        /// Builds one refinement band whose first argument is its tier. In these tables the idol
        /// name carries the same number as that tier, as in Band(3, "Upgrader3Weapon", ...), so
        /// keep the two in step when adding a band. values holds four numbers for weapons, armour
        /// and shields, and two for capes and staves. stamina holds two numbers for melee and
        /// pickaxe entries, one for bows and null for crossbows. block holds four numbers or null.
        /// </summary>
        private static RefinementBand Band(
            int tier, string idol, string resource, int firstCost, int laterCost,
            float[] values, float[] stamina, float[] block)
        {
            // Arguments reach the constructor in the same order: tier, idol, resource, firstCost,
            // laterCost, values, stamina, block. Swapping two int or two float[] arguments
            // therefore compiles and silently misplaces data; stamina and block, for instance, are
            // both float[] and both accept null.
            return new RefinementBand(tier, idol, resource, firstCost, laterCost, values, stamina, block);
        }

        // ---- weapons -----------------------------------------------------------------

        private static RefinementItem[] CreateWeapons()
        {
            // Each weapon lists bands from the tier above its own up to tier 7, lowest first; a
            // weapon already at tier 7 gets one tier-7 band. Later bands repeat the numbers of
            // sibling weapons, so mostly the first band sets an entry apart. Its four values step
            // evenly from the item's value to that band's last value, rounded to whole numbers,
            // and each later band steps on from the previous band's end. Example, SwordIron: value
            // 73 and band 3 ending at 100 give a step of 6.75, so 79.75, 86.5, 93.25 and 100 are
            // stored as 80, 87, 93, 100.
            return new[]
            {
                Item("SwordBronze", RefinementKind.Melee, 1, 4, 53f, 12f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 59f, 66f, 72f, 78f }, new[] { 10f, 20f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 40, 20, new[] { 84f, 89f, 95f, 100f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 32f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordIron", RefinementKind.Melee, 2, 4, 73f, 21f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 40, 20, new[] { 80f, 87f, 93f, 100f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 32f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordSilver", RefinementKind.Melee, 3, 4, 93f, 30f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 100f, 107f, 114f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 32f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordBlackmetal", RefinementKind.Melee, 4, 4, 113f, 39f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 121f, 128f, 136f, 143f }, new[] { 16f, 32f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordMistwalker", RefinementKind.Melee, 5, 4, 133f, 48f,
                    new DamageShares(0f, 0f, 0f, 6f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 141f, 149f, 156f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordNiedhogg", RefinementKind.Melee, 6, 4, 153f, 57f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 169f, 184f, 200f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordGold", RefinementKind.Melee, 7, 4, 200f, 66f,
                    new DamageShares(0f, 10f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 204f, 208f, 211f, 215f }, new[] { 16f, 28f }, null)),

                Item("SwordDyrnwyn", RefinementKind.Melee, 6, 4, 163f, 57f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 176f, 189f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("AxeFlint", RefinementKind.Melee, 0, 4, 35f, 4f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "Bronze", 8, 4, new[] { 41f, 47f, 53f, 59f }, new[] { 8f, 16f }, null),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 65f, 70f, 76f, 81f }, new[] { 10f, 20f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 40, 20, new[] { 86f, 92f, 97f, 102f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 108f, 113f, 119f, 124f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 130f, 135f, 141f, 146f }, new[] { 14f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 152f, 158f, 163f, 169f }, new[] { 15f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 182f, 195f, 208f, 221f }, new[] { 16f, 28f }, null)),

                Item("AxeBronze", RefinementKind.Melee, 1, 4, 55f, 12f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 62f, 68f, 75f, 81f }, new[] { 10f, 20f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 40, 20, new[] { 86f, 92f, 97f, 102f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 108f, 113f, 119f, 124f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 130f, 135f, 141f, 146f }, new[] { 14f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 152f, 158f, 163f, 169f }, new[] { 15f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 182f, 195f, 208f, 221f }, new[] { 16f, 28f }, null)),

                Item("AxeIron", RefinementKind.Melee, 2, 4, 75f, 21f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 40, 20, new[] { 82f, 89f, 95f, 102f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 108f, 113f, 119f, 124f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 130f, 135f, 141f, 146f }, new[] { 14f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 152f, 158f, 163f, 169f }, new[] { 15f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 182f, 195f, 208f, 221f }, new[] { 16f, 28f }, null)),

                Item("AxeBlackMetal", RefinementKind.Melee, 4, 4, 115f, 39f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 123f, 131f, 138f, 146f }, new[] { 14f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 152f, 158f, 163f, 169f }, new[] { 15f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 182f, 195f, 208f, 221f }, new[] { 16f, 28f }, null)),

                Item("AxeGold", RefinementKind.Melee, 7, 4, 206f, 66f,
                    new DamageShares(0f, 10f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 210f, 214f, 217f, 221f }, new[] { 16f, 28f }, null)),

                Item("AxeStone", RefinementKind.Melee, 0, 4, 30f, 3f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "Bronze", 8, 4, new[] { 37f, 45f, 52f, 59f }, new[] { 8f, 16f }, null),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 65f, 70f, 76f, 81f }, new[] { 10f, 20f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 40, 20, new[] { 86f, 92f, 97f, 102f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 108f, 113f, 119f, 124f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 130f, 135f, 141f, 146f }, new[] { 14f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 152f, 158f, 163f, 169f }, new[] { 15f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 182f, 195f, 208f, 221f }, new[] { 16f, 28f }, null)),

                Item("AxeJotunBane", RefinementKind.Melee, 5, 4, 95f, 48f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 114f, 132f, 151f, 169f }, new[] { 15f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 182f, 195f, 208f, 221f }, new[] { 16f, 28f }, null)),

                Item("Club", RefinementKind.Melee, 0, 4, 30f, 3f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "Bronze", 8, 4, new[] { 37f, 44f, 50f, 57f }, new[] { 8f, 16f }, null),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 62f, 68f, 73f, 78f }, new[] { 10f, 20f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 84f, 89f, 95f, 100f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "Needle", 5, 2, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 15f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 15, 8, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("MaceBronze", RefinementKind.Melee, 1, 4, 53f, 12f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 59f, 66f, 72f, 78f }, new[] { 10f, 20f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 84f, 89f, 95f, 100f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "Needle", 5, 2, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 15f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 15, 8, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("MaceIron", RefinementKind.Melee, 2, 4, 73f, 21f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 80f, 87f, 93f, 100f }, new[] { 12f, 24f }, null),
                    Band(4, "Upgrader4Weapon", "Needle", 5, 2, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 15f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 15, 8, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("MaceSilver", RefinementKind.Melee, 3, 4, 93f, 30f,
                    new DamageShares(0f, 0f, 0f, 6f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "Needle", 5, 2, new[] { 100f, 107f, 114f, 121f }, new[] { 14f, 28f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 127f, 132f, 138f, 143f }, new[] { 15f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 15, 8, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("MaceNeedle", RefinementKind.Melee, 4, 4, 113f, 39f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 121f, 128f, 136f, 143f }, new[] { 15f, 28f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 15, 8, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 28f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 28f }, null)),

                Item("MaceEldner", RefinementKind.Melee, 6, 4, 153f, 57f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 169f, 184f, 200f, 215f }, new[] { 16f, 28f }, null)),

                Item("MaceGold", RefinementKind.Melee, 7, 4, 200f, 66f,
                    new DamageShares(10f, 0f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 204f, 208f, 211f, 215f }, new[] { 16f, 28f }, null)),

                Item("SledgeStagbreaker", RefinementKind.Melee, 0, 4, 43f, 4f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "Bronze", 8, 4, new[] { 48f, 53f, 57f, 62f }, new[] { 16f, 20f }, new[] { 7f, 10f, 13f, 16f }),
                    Band(2, "Upgrader2Weapon", "Iron", 30, 15, new[] { 66f, 70f, 74f, 78f }, new[] { 20f, 20f }, new[] { 19f, 22f, 25f, 28f }),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 86f, 95f, 103f, 111f }, new[] { 23f, 20f }, new[] { 30f, 32f, 34f, 36f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 119f, 127f, 135f, 143f }, new[] { 25f, 20f }, new[] { 38f, 40f, 42f, 44f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 2, new[] { 151f, 159f, 167f, 175f }, new[] { 28f, 20f }, new[] { 46f, 48f, 50f, 52f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 182f, 190f, 197f, 204f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 222f, 239f, 257f, 274f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f })),

                Item("SledgeIron", RefinementKind.Melee, 2, 4, 73f, 28f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 83f, 92f, 102f, 111f }, new[] { 23f, 20f }, new[] { 30f, 32f, 34f, 36f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 119f, 127f, 135f, 143f }, new[] { 25f, 20f }, new[] { 38f, 40f, 42f, 44f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 2, new[] { 151f, 159f, 167f, 175f }, new[] { 28f, 20f }, new[] { 46f, 48f, 50f, 52f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 182f, 190f, 197f, 204f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 222f, 239f, 257f, 274f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f })),

                Item("SledgeDemolisher", RefinementKind.Melee, 5, 4, 163f, 52f,
                    new DamageShares(6f, 0f, 0f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 173f, 184f, 194f, 204f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 222f, 239f, 257f, 274f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f })),

                Item("SledgeGold", RefinementKind.Melee, 7, 4, 255f, 52f,
                    new DamageShares(10f, 0f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 260f, 265f, 269f, 274f }, new[] { 28f, 20f }, new[] { 52f, 52f, 52f, 52f })),

                Item("AtgeirBronze", RefinementKind.Melee, 1, 4, 63f, 16f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 30, 15, new[] { 70f, 76f, 83f, 89f }, new[] { 14f, 28f }, new[] { 19f, 22f, 25f, 28f }),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 95f, 100f, 106f, 111f }, new[] { 16f, 32f }, new[] { 31f, 34f, 37f, 40f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 116f, 122f, 127f, 132f }, new[] { 18f, 36f }, new[] { 43f, 46f, 49f, 52f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 15, 15, new[] { 138f, 143f, 149f, 154f }, new[] { 20f, 40f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 160f, 165f, 171f, 176f }, new[] { 20f, 40f }, new[] { 66f, 68f, 69f, 71f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 189f, 202f, 215f, 228f }, new[] { 20f, 40f }, new[] { 75f, 80f, 84f, 88f })),

                Item("AtgeirIron", RefinementKind.Melee, 2, 4, 83f, 28f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 90f, 97f, 104f, 111f }, new[] { 16f, 32f }, new[] { 31f, 34f, 37f, 40f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 116f, 122f, 127f, 132f }, new[] { 18f, 36f }, new[] { 43f, 46f, 49f, 52f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 15, 15, new[] { 138f, 143f, 149f, 154f }, new[] { 20f, 40f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 160f, 165f, 171f, 176f }, new[] { 20f, 40f }, new[] { 66f, 68f, 69f, 71f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 189f, 202f, 215f, 228f }, new[] { 20f, 40f }, new[] { 75f, 80f, 84f, 88f })),

                Item("AtgeirBlackmetal", RefinementKind.Melee, 4, 4, 123f, 52f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 15, 15, new[] { 131f, 139f, 146f, 154f }, new[] { 20f, 40f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 160f, 165f, 171f, 176f }, new[] { 20f, 40f }, new[] { 66f, 68f, 69f, 71f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 189f, 202f, 215f, 228f }, new[] { 20f, 40f }, new[] { 75f, 80f, 84f, 88f })),

                Item("AtgeirHimminAfl", RefinementKind.Melee, 5, 4, 143f, 64f,
                    new DamageShares(0f, 0f, 0f, 0f, 6f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 151f, 160f, 168f, 176f }, new[] { 20f, 40f }, new[] { 66f, 68f, 69f, 71f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 189f, 202f, 215f, 228f }, new[] { 20f, 40f }, new[] { 75f, 80f, 84f, 88f })),

                Item("AtgeirGold", RefinementKind.Melee, 7, 4, 212f, 88f,
                    new DamageShares(0f, 0f, 10f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 216f, 220f, 224f, 228f }, new[] { 20f, 40f }, new[] { 88f, 88f, 88f, 88f })),

                Item("SpearFlint", RefinementKind.Melee, 0, 4, 38f, 4f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "Bronze", 6, 4, new[] { 43f, 48f, 52f, 57f }, new[] { 8f, 10f }, null),
                    Band(2, "Upgrader2Weapon", "Iron", 10, 5, new[] { 62f, 68f, 73f, 78f }, new[] { 10f, 12f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 2, 1, new[] { 84f, 89f, 95f, 100f }, new[] { 12f, 14f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 16f }, null),
                    Band(5, "Upgrader5Weapon", "Carapace", 4, 4, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 18f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 6, 6, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 18f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 18f }, null)),

                Item("SpearBronze", RefinementKind.Melee, 1, 4, 53f, 12f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 10, 5, new[] { 59f, 66f, 72f, 78f }, new[] { 10f, 12f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 2, 1, new[] { 84f, 89f, 95f, 100f }, new[] { 12f, 14f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 16f }, null),
                    Band(5, "Upgrader5Weapon", "Carapace", 4, 4, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 18f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 6, 6, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 18f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 18f }, null)),

                Item("SpearElderbark", RefinementKind.Melee, 2, 4, 73f, 21f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 2, 1, new[] { 80f, 87f, 93f, 100f }, new[] { 12f, 14f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 105f, 111f, 116f, 121f }, new[] { 14f, 16f }, null),
                    Band(5, "Upgrader5Weapon", "Carapace", 4, 4, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 18f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 6, 6, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 18f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 18f }, null)),

                Item("SpearWolfFang", RefinementKind.Melee, 3, 4, 93f, 30f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 100f, 107f, 114f, 121f }, new[] { 14f, 16f }, null),
                    Band(5, "Upgrader5Weapon", "Carapace", 4, 4, new[] { 127f, 132f, 138f, 143f }, new[] { 16f, 18f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 6, 6, new[] { 148f, 154f, 159f, 164f }, new[] { 16f, 18f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 18f }, null)),

                Item("SpearCarapace", RefinementKind.Melee, 5, 4, 133f, 48f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 6, 6, new[] { 141f, 149f, 156f, 164f }, new[] { 16f, 18f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 177f, 190f, 202f, 215f }, new[] { 16f, 18f }, null)),

                Item("SpearSplitner", RefinementKind.Melee, 6, 4, 153f, 57f,
                    new DamageShares(0f, 0f, 6f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 169f, 184f, 200f, 215f }, new[] { 16f, 18f }, null)),

                Item("SpearGold", RefinementKind.Melee, 7, 4, 200f, 66f,
                    new DamageShares(0f, 0f, 10f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 204f, 208f, 211f, 215f }, new[] { 16f, 18f }, null)),

                Item("KnifeFlint", RefinementKind.Melee, 0, 4, 16f, 2f,
                    new DamageShares(0f, 1f, 1f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "Copper", 8, 4, new[] { 20f, 24f, 28f, 32f }, new[] { 6f, 18f }, null),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 36f, 39f, 43f, 46f }, new[] { 8f, 24f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 10, 5, new[] { 50f, 53f, 57f, 60f }, new[] { 10f, 30f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 10, 4, new[] { 65f, 70f, 75f, 80f }, new[] { 12f, 36f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 86f, 93f, 99f, 105f }, new[] { 12f, 37f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 112f, 119f, 125f, 132f }, new[] { 13f, 39f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 148f, 163f, 179f, 194f }, new[] { 14f, 42f }, null)),

                Item("KnifeCopper", RefinementKind.Melee, 1, 4, 30f, 2f,
                    new DamageShares(0f, 1f, 1f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 34f, 38f, 42f, 46f }, new[] { 8f, 24f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 10, 5, new[] { 50f, 53f, 57f, 60f }, new[] { 10f, 30f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 10, 4, new[] { 65f, 70f, 75f, 80f }, new[] { 12f, 36f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 86f, 93f, 99f, 105f }, new[] { 12f, 37f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 112f, 119f, 125f, 132f }, new[] { 13f, 39f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 148f, 163f, 179f, 194f }, new[] { 14f, 42f }, null)),

                Item("KnifeSilver", RefinementKind.Melee, 3, 4, 56f, 2f,
                    new DamageShares(0f, 1f, 1f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 10, 4, new[] { 62f, 68f, 74f, 80f }, new[] { 12f, 36f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 86f, 93f, 99f, 105f }, new[] { 12f, 37f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 112f, 119f, 125f, 132f }, new[] { 13f, 39f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 148f, 163f, 179f, 194f }, new[] { 14f, 42f }, null)),

                Item("KnifeBlackMetal", RefinementKind.Melee, 4, 4, 74f, 2f,
                    new DamageShares(0f, 1f, 1f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 82f, 90f, 97f, 105f }, new[] { 12f, 37f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 112f, 119f, 125f, 132f }, new[] { 13f, 39f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 148f, 163f, 179f, 194f }, new[] { 14f, 42f }, null)),

                Item("KnifeGold", RefinementKind.Melee, 7, 4, 180f, 2f,
                    new DamageShares(0f, 5f, 5f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 184f, 187f, 191f, 194f }, new[] { 14f, 42f }, null)),

                Item("KnifeChitin", RefinementKind.Melee, 3, 4, 46f, 2f,
                    new DamageShares(0f, 1f, 1f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 10, 4, new[] { 55f, 63f, 72f, 80f }, new[] { 12f, 36f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 5, new[] { 86f, 93f, 99f, 105f }, new[] { 12f, 37f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 12, 10, new[] { 112f, 119f, 125f, 132f }, new[] { 13f, 39f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 148f, 163f, 179f, 194f }, new[] { 14f, 42f }, null)),

                Item("FistBjornClaw", RefinementKind.Melee, 1, 4, 37f, 8f,
                    new DamageShares(0f, 4f, 0f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 35, 15, new[] { 43f, 48f, 54f, 59f }, new[] { 8f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(3, "Upgrader3Weapon", "Silver", 10, 1, new[] { 64f, 68f, 73f, 77f }, new[] { 10f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 2, 1, new[] { 83f, 88f, 94f, 99f }, new[] { 12f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 102f, 105f, 108f, 111f }, new[] { 12f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 114f, 116f, 119f, 121f }, new[] { 13f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 128f, 135f, 141f, 148f }, new[] { 14f, 20f }, new[] { 8f, 8f, 8f, 8f })),

                Item("FistFenrirClaw", RefinementKind.Melee, 3, 4, 72f, 8f,
                    new DamageShares(0f, 4f, 0f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 2, 1, new[] { 79f, 86f, 92f, 99f }, new[] { 12f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 102f, 105f, 108f, 111f }, new[] { 12f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 114f, 116f, 119f, 121f }, new[] { 13f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 128f, 135f, 141f, 148f }, new[] { 14f, 20f }, new[] { 8f, 8f, 8f, 8f })),

                Item("FistBjornUndeadClaw", RefinementKind.Melee, 4, 4, 92f, 8f,
                    new DamageShares(0f, 4f, 0f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 97f, 102f, 106f, 111f }, new[] { 12f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 114f, 116f, 119f, 121f }, new[] { 13f, 20f }, new[] { 8f, 8f, 8f, 8f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 128f, 135f, 141f, 148f }, new[] { 14f, 20f }, new[] { 8f, 8f, 8f, 8f })),

                Item("FistGold", RefinementKind.Melee, 7, 4, 138f, 8f,
                    new DamageShares(0f, 8f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 141f, 143f, 146f, 148f }, new[] { 14f, 20f }, new[] { 8f, 8f, 8f, 8f })),

                Item("Battleaxe", RefinementKind.Melee, 2, 4, 88f, 28f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 95f, 102f, 109f, 116f }, new[] { 18f, 9f }, new[] { 31f, 34f, 37f, 40f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 122f, 127f, 133f, 138f }, new[] { 20f, 10f }, new[] { 43f, 46f, 49f, 52f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 143f, 149f, 154f, 159f }, new[] { 22f, 11f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 165f, 171f, 176f, 182f }, new[] { 22f, 11f }, new[] { 65f, 66f, 67f, 68f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 195f, 208f, 221f, 234f }, new[] { 22f, 11f }, new[] { 70f, 72f, 74f, 76f })),

                Item("BattleaxeCrystal", RefinementKind.Melee, 3, 4, 108f, 40f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 116f, 123f, 131f, 138f }, new[] { 20f, 10f }, new[] { 43f, 46f, 49f, 52f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 143f, 149f, 154f, 159f }, new[] { 22f, 11f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 165f, 171f, 176f, 182f }, new[] { 22f, 11f }, new[] { 65f, 66f, 67f, 68f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 195f, 208f, 221f, 234f }, new[] { 22f, 11f }, new[] { 70f, 72f, 74f, 76f })),

                Item("BattleaxeBlackmetal", RefinementKind.Melee, 4, 4, 128f, 52f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 136f, 144f, 151f, 159f }, new[] { 22f, 11f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 165f, 171f, 176f, 182f }, new[] { 22f, 11f }, new[] { 65f, 66f, 67f, 68f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 195f, 208f, 221f, 234f }, new[] { 22f, 11f }, new[] { 70f, 72f, 74f, 76f })),

                Item("BattleaxeSkullSplittur", RefinementKind.Melee, 5, 4, 148f, 64f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 157f, 165f, 174f, 182f }, new[] { 22f, 11f }, new[] { 65f, 66f, 67f, 68f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 195f, 208f, 221f, 234f }, new[] { 22f, 11f }, new[] { 70f, 72f, 74f, 76f })),

                Item("BattleaxeGold", RefinementKind.Melee, 7, 4, 218f, 76f,
                    new DamageShares(0f, 10f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 222f, 226f, 230f, 234f }, new[] { 22f, 11f }, new[] { 76f, 76f, 76f, 76f })),

                Item("THSwordKrom", RefinementKind.Melee, 5, 4, 168f, 52f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 177f, 185f, 194f, 202f }, new[] { 20f, 40f }, new[] { 55f, 58f, 61f, 64f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 216f, 230f, 244f, 258f }, new[] { 20f, 40f }, new[] { 67f, 70f, 73f, 76f })),

                Item("THSwordSlayer", RefinementKind.Melee, 6, 4, 188f, 64f,
                    new DamageShares(0f, 6f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 206f, 223f, 241f, 258f }, new[] { 20f, 40f }, new[] { 67f, 70f, 73f, 76f })),

                Item("THSwordGold", RefinementKind.Melee, 7, 4, 240f, 76f,
                    new DamageShares(0f, 10f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 245f, 249f, 254f, 258f }, new[] { 20f, 40f }, new[] { 76f, 76f, 76f, 76f })),

                Item("AxeEarly", RefinementKind.Melee, 2, 4, 45f, 4f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 53f, 62f, 70f, 78f }, new[] { 9f, 17f }, new[] { 7f, 11f, 14f, 17f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 30, 15, new[] { 86f, 93f, 101f, 108f }, new[] { 11f, 22f }, new[] { 21f, 24f, 28f, 31f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 116f, 123f, 131f, 138f }, new[] { 14f, 27f }, new[] { 34f, 38f, 41f, 44f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 24, 15, new[] { 145f, 153f, 160f, 167f }, new[] { 16f, 32f }, new[] { 47f, 51f, 54f, 57f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 180f, 193f, 205f, 218f }, new[] { 16f, 32f }, new[] { 62f, 66f, 71f, 75f })),

                Item("AxeBerzerkr", RefinementKind.Melee, 6, 4, 155f, 57f,
                    new DamageShares(0f, 5f, 0f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 171f, 187f, 202f, 218f }, new[] { 16f, 32f }, new[] { 62f, 66f, 71f, 75f })),

                Item("Bow", RefinementKind.Bow, 0, 4, 31f, 3f,
                    new DamageShares(0f, 0f, 3f, 0f, 0f, 0f),
                    Band(1, "Upgrader1Weapon", "RoundLog", 10, 5, new[] { 34f, 38f, 41f, 44f }, new[] { 6f }, null),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 47f, 50f, 52f, 55f }, new[] { 8f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 20, 10, new[] { 56f, 58f, 59f, 60f }, new[] { 10f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 64f, 68f, 71f, 75f }, new[] { 12f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 79f, 83f, 86f, 90f }, new[] { 14f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 5, 5, new[] { 93f, 96f, 98f, 101f }, new[] { 14f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 109f, 117f, 125f, 133f }, new[] { 14f }, null)),

                Item("BowFineWood", RefinementKind.Bow, 1, 4, 41f, 3f,
                    new DamageShares(0f, 0f, 3f, 0f, 0f, 0f),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 45f, 48f, 52f, 55f }, new[] { 8f }, null),
                    Band(3, "Upgrader3Weapon", "Silver", 20, 10, new[] { 56f, 58f, 59f, 60f }, new[] { 10f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 64f, 68f, 71f, 75f }, new[] { 12f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 79f, 83f, 86f, 90f }, new[] { 14f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 5, 5, new[] { 93f, 96f, 98f, 101f }, new[] { 14f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 109f, 117f, 125f, 133f }, new[] { 14f }, null)),

                Item("BowHuntsman", RefinementKind.Bow, 2, 4, 51f, 3f,
                    new DamageShares(0f, 0f, 3f, 0f, 0f, 0f),
                    Band(3, "Upgrader3Weapon", "Silver", 20, 10, new[] { 53f, 56f, 58f, 60f }, new[] { 10f }, null),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 64f, 68f, 71f, 75f }, new[] { 12f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 79f, 83f, 86f, 90f }, new[] { 14f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 5, 5, new[] { 93f, 96f, 98f, 101f }, new[] { 14f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 109f, 117f, 125f, 133f }, new[] { 14f }, null)),

                Item("BowDraugrFang", RefinementKind.Bow, 3, 4, 56f, 3f,
                    new DamageShares(0f, 0f, 3f, 0f, 0f, 0f),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 20, 10, new[] { 61f, 66f, 70f, 75f }, new[] { 12f }, null),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 79f, 83f, 86f, 90f }, new[] { 14f }, null),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 5, 5, new[] { 93f, 96f, 98f, 101f }, new[] { 14f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 109f, 117f, 125f, 133f }, new[] { 14f }, null)),

                Item("BowSpineSnap", RefinementKind.Bow, 5, 4, 84f, 3f,
                    new DamageShares(0f, 0f, 4f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 5, 5, new[] { 88f, 93f, 97f, 101f }, new[] { 14f }, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 109f, 117f, 125f, 133f }, new[] { 14f }, null)),

                Item("BowAshlands", RefinementKind.Bow, 6, 4, 94f, 3f,
                    new DamageShares(0f, 0f, 4f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 104f, 114f, 123f, 133f }, new[] { 14f }, null)),

                Item("BowGold", RefinementKind.Bow, 7, 4, 124f, 3f,
                    new DamageShares(0f, 0f, 8f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 126f, 129f, 131f, 133f }, new[] { 14f }, null)),

                Item("CrossbowArbalest", RefinementKind.Crossbow, 5, 4, 209f, 3f,
                    new DamageShares(0f, 0f, 3f, 0f, 0f, 0f),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 8, 4, new[] { 218f, 228f, 237f, 246f }, null, null),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 262f, 278f, 294f, 310f }, null, null)),

                Item("CrossbowRipper", RefinementKind.Crossbow, 6, 4, 229f, 3f,
                    new DamageShares(0f, 0f, 3f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 249f, 270f, 290f, 310f }, null, null)),

                Item("CrossbowGold", RefinementKind.Crossbow, 7, 4, 288f, 3f,
                    new DamageShares(0f, 0f, 8f, 0f, 0f, 0f),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 294f, 299f, 305f, 310f }, null, null)),

                Item("KnifeSkollAndHati", RefinementKind.Melee, 4, 4, 96f, 24f,
                    new DamageShares(0f, 1f, 1f, 0f, 0f, 0f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 102f, 109f, 115f, 121f }, new[] { 14f, 42f }, new[] { 25f, 26f, 27f, 28f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 126f, 131f, 135f, 140f }, new[] { 14f, 42f }, new[] { 29f, 30f, 31f, 32f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 151f, 162f, 172f, 183f }, new[] { 14f, 42f }, new[] { 35f, 37f, 40f, 42f })),

                Item("PickaxeBronze", RefinementKind.Pickaxe, 1, 4, 37f, 2f,
                    new DamageShares(0f, 0f, 0f, 0f, 0f, 1f),
                    Band(2, "Upgrader2Weapon", "Iron", 20, 10, new[] { 41f, 45f, 48f, 52f }, new[] { 10f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 54f, 56f, 58f, 60f }, new[] { 12f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 25, 15, new[] { 62f, 65f, 67f, 69f }, new[] { 14f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 72f, 75f, 78f, 81f }, new[] { 14f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 84f, 88f, 91f, 94f }, new[] { 14f, 20f }, new[] { 2f, 3f, 3f, 3f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 101f, 108f, 114f, 121f }, new[] { 14f, 20f }, new[] { 3f, 4f, 4f, 4f })),

                Item("PickaxeIron", RefinementKind.Pickaxe, 2, 4, 48f, 2f,
                    new DamageShares(0f, 0f, 0f, 0f, 0f, 1f),
                    Band(3, "Upgrader3Weapon", "Silver", 30, 15, new[] { 51f, 54f, 57f, 60f }, new[] { 12f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(4, "Upgrader4Weapon", "BlackMetal", 25, 15, new[] { 62f, 65f, 67f, 69f }, new[] { 14f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 72f, 75f, 78f, 81f }, new[] { 14f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 84f, 88f, 91f, 94f }, new[] { 14f, 20f }, new[] { 2f, 3f, 3f, 3f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 101f, 108f, 114f, 121f }, new[] { 14f, 20f }, new[] { 3f, 4f, 4f, 4f })),

                Item("PickaxeBlackMetal", RefinementKind.Pickaxe, 4, 4, 64f, 2f,
                    new DamageShares(0f, 0f, 0f, 0f, 0f, 1f),
                    Band(5, "Upgrader5Weapon", "Eitr", 10, 0, new[] { 68f, 73f, 77f, 81f }, new[] { 14f, 20f }, new[] { 2f, 2f, 2f, 2f }),
                    Band(6, "Upgrader6Weapon", "FlametalNew", 30, 15, new[] { 84f, 88f, 91f, 94f }, new[] { 14f, 20f }, new[] { 2f, 3f, 3f, 3f }),
                    Band(7, "Upgrader7Weapon", "Gold", 20, 10, new[] { 101f, 108f, 114f, 121f }, new[] { 14f, 20f }, new[] { 3f, 4f, 4f, 4f }))
            };
        }

        /// <summary>Weapon prefab variants mapped to the base weapon whose bands they share.</summary>
        private static string[,] WeaponVariants()
        {
            // Each row maps one variant prefab name, in column 0, to the weapon whose entry it
            // reuses, in column 1. The mapping is listed explicitly rather than derived from the
            // name, because the suffixes follow no single rule: "SpearSplitner_Blood" uses an
            // underscore, while "SwordNiedhoggBlood" has none. To add a variant, append a row
            // whose base is an existing CreateWeapons prefab and whose alias appears nowhere else
            // in the table. The alias then shares every tier, value, share and band of its base.
            return new[,]
            {
                { "AtgeirGold_BloodLightning", "AtgeirGold" },
                { "AtgeirGold_FrostFire", "AtgeirGold" },
                { "AxeBerzerkrBlood", "AxeBerzerkr" },
                { "AxeBerzerkrLightning", "AxeBerzerkr" },
                { "AxeBerzerkrNature", "AxeBerzerkr" },
                { "AxeGold_BloodLightning", "AxeGold" },
                { "AxeGold_FrostFire", "AxeGold" },
                { "BattleaxeGold_BloodLightning", "BattleaxeGold" },
                { "BattleaxeGold_FrostFire", "BattleaxeGold" },
                { "BowAshlandsBlood", "BowAshlands" },
                { "BowAshlandsRoot", "BowAshlands" },
                { "BowAshlandsStorm", "BowAshlands" },
                { "BowGold_BloodLightning", "BowGold" },
                { "BowGold_FrostFire", "BowGold" },
                { "CrossbowGold_BloodLightning", "CrossbowGold" },
                { "CrossbowGold_FrostFire", "CrossbowGold" },
                { "CrossbowRipperBlood", "CrossbowRipper" },
                { "CrossbowRipperLightning", "CrossbowRipper" },
                { "CrossbowRipperNature", "CrossbowRipper" },
                { "FistGold_BloodLightning", "FistGold" },
                { "FistGold_FrostFire", "FistGold" },
                { "KnifeGold_BloodLightning", "KnifeGold" },
                { "KnifeGold_FrostFire", "KnifeGold" },
                { "MaceEldnerBlood", "MaceEldner" },
                { "MaceEldnerLightning", "MaceEldner" },
                { "MaceEldnerNature", "MaceEldner" },
                { "MaceGold_BloodLightning", "MaceGold" },
                { "MaceGold_FrostFire", "MaceGold" },
                { "SledgeGold_BloodLightning", "SledgeGold" },
                { "SledgeGold_FrostFire", "SledgeGold" },
                { "SpearGold_BloodLightning", "SpearGold" },
                { "SpearGold_FrostFire", "SpearGold" },
                { "SpearSplitner_Blood", "SpearSplitner" },
                { "SpearSplitner_Lightning", "SpearSplitner" },
                { "SpearSplitner_Nature", "SpearSplitner" },
                { "SwordGold_BloodLightning", "SwordGold" },
                { "SwordGold_FrostFire", "SwordGold" },
                { "SwordNiedhoggBlood", "SwordNiedhogg" },
                { "SwordNiedhoggLightning", "SwordNiedhogg" },
                { "SwordNiedhoggNature", "SwordNiedhogg" },
                { "THSwordGold_BloodLightning", "THSwordGold" },
                { "THSwordGold_FrostFire", "THSwordGold" },
                { "THSwordSlayerBlood", "THSwordSlayer" },
                { "THSwordSlayerLightning", "THSwordSlayer" },
                { "THSwordSlayerNature", "THSwordSlayer" }
            };
        }

        // ---- armour ------------------------------------------------------------------

        private static RefinementItem[] CreateArmor()
        {
            // Armour values past the first band climb by 1.5 each, and the first band steps evenly
            // from the item's value to its last value without rounding, so halves are kept.
            // Example, HelmetBronze: value 14 and band 2 ending at 22 give a step of (22 - 14) / 4
            // = 2, hence 16, 18, 20, 22; band 3 then continues from 22 by 1.5 to 23.5, 25, 26.5,
            // 28. Helmets and body pieces of a set share values, but some bands differ in
            // firstCost and laterCost, such as 15 and 10 on HelmetBronze's tier-4 band against 20
            // and 10 on ArmorBronzeChest's.
            return new[]
            {
                Gear("HelmetBronze", RefinementKind.Armor, 1, 4, 14f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 16f, 18f, 20f, 22f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorBronzeChest", RefinementKind.Armor, 1, 4, 14f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 16f, 18f, 20f, 22f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorBronzeLegs", RefinementKind.Armor, 1, 4, 14f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 16f, 18f, 20f, 22f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("HelmetIron", RefinementKind.Armor, 2, 4, 20f,
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 22f, 24f, 26f, 28f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorIronChest", RefinementKind.Armor, 2, 4, 20f,
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 22f, 24f, 26f, 28f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorIronLegs", RefinementKind.Armor, 2, 4, 20f,
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 22f, 24f, 26f, 28f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("HelmetDrake", RefinementKind.Armor, 3, 4, 26f,
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 28f, 30f, 32f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorWolfChest", RefinementKind.Armor, 3, 4, 26f,
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 28f, 30f, 32f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorWolfLegs", RefinementKind.Armor, 3, 4, 26f,
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 28f, 30f, 32f, 34f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("HelmetPadded", RefinementKind.Armor, 4, 4, 32f,
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 34f, 36f, 38f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorPaddedCuirass", RefinementKind.Armor, 4, 4, 32f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 34f, 36f, 38f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorPaddedGreaves", RefinementKind.Armor, 4, 4, 32f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 34f, 36f, 38f, 40f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 41.5f, 43f, 44.5f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("HelmetCarapace", RefinementKind.Armor, 5, 4, 38f,
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 40f, 42f, 44f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorCarapaceChest", RefinementKind.Armor, 5, 4, 38f,
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 40f, 42f, 44f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("ArmorCarapaceLegs", RefinementKind.Armor, 5, 4, 38f,
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 40f, 42f, 44f, 46f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 47.5f, 49f, 50.5f, 52f }, null, null)),

                Gear("HelmetFlametal", RefinementKind.Armor, 6, 4, 44f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 46f, 48f, 50f, 52f }, null, null)),

                Gear("ArmorFlametalChest", RefinementKind.Armor, 6, 4, 44f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 46f, 48f, 50f, 52f }, null, null)),

                Gear("ArmorFlametalLegs", RefinementKind.Armor, 6, 4, 44f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 46f, 48f, 50f, 52f }, null, null)),

                Gear("HelmetDNHeavy", RefinementKind.Armor, 7, 4, 50f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 50.5f, 51f, 51.5f, 52f }, null, null)),

                Gear("ArmorDeepNorthHeavyChest", RefinementKind.Armor, 7, 4, 50f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 50.5f, 51f, 51.5f, 52f }, null, null)),

                Gear("ArmorDeepNorthHeavylegs", RefinementKind.Armor, 7, 4, 50f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 50.5f, 51f, 51.5f, 52f }, null, null)),

                Gear("HelmetLeather", RefinementKind.Armor, 0, 4, 8f,
                    Band(1, "Upgrader1Armor", "Bronze", 5, 3, new[] { 8.5f, 9f, 9.5f, 10f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 11.5f, 13f, 14.5f, 16f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 17.5f, 19f, 20.5f, 22f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 41.5f, 43f, 44.5f, 46f }, null, null)),

                Gear("ArmorLeatherChest", RefinementKind.Armor, 0, 4, 8f,
                    Band(1, "Upgrader1Armor", "Bronze", 5, 3, new[] { 8.5f, 9f, 9.5f, 10f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 11.5f, 13f, 14.5f, 16f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 17.5f, 19f, 20.5f, 22f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 41.5f, 43f, 44.5f, 46f }, null, null)),

                Gear("ArmorLeatherLegs", RefinementKind.Armor, 0, 4, 8f,
                    Band(1, "Upgrader1Armor", "Bronze", 5, 3, new[] { 8.5f, 9f, 9.5f, 10f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 11.5f, 13f, 14.5f, 16f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 17.5f, 19f, 20.5f, 22f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 41.5f, 43f, 44.5f, 46f }, null, null)),

                Gear("ArmorRagsChest", RefinementKind.Armor, 0, 2, 2f,
                    Band(1, "Upgrader1Armor", "Bronze", 5, 3, new[] { 2.5f, 3f, 3.5f, 4f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 5.5f, 7f, 8.5f, 10f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 11.5f, 13f, 14.5f, 16f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 17.5f, 19f, 20.5f, 22f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 35.5f, 37f, 38.5f, 40f }, null, null)),

                Gear("ArmorRagsLegs", RefinementKind.Armor, 0, 2, 2f,
                    Band(1, "Upgrader1Armor", "Bronze", 5, 3, new[] { 2.5f, 3f, 3.5f, 4f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 5.5f, 7f, 8.5f, 10f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 11.5f, 13f, 14.5f, 16f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 17.5f, 19f, 20.5f, 22f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 35.5f, 37f, 38.5f, 40f }, null, null)),

                Gear("HelmetTrollLeather", RefinementKind.Armor, 1, 4, 12f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 14f, 16f, 18f, 20f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 21.5f, 23f, 24.5f, 26f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 27.5f, 29f, 30.5f, 32f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 33.5f, 35f, 36.5f, 38f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 39.5f, 41f, 42.5f, 44f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 45.5f, 47f, 48.5f, 50f }, null, null)),

                Gear("ArmorTrollLeatherChest", RefinementKind.Armor, 1, 4, 12f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 14f, 16f, 18f, 20f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 21.5f, 23f, 24.5f, 26f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 27.5f, 29f, 30.5f, 32f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 33.5f, 35f, 36.5f, 38f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 39.5f, 41f, 42.5f, 44f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 45.5f, 47f, 48.5f, 50f }, null, null)),

                Gear("ArmorTrollLeatherLegs", RefinementKind.Armor, 1, 4, 12f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 14f, 16f, 18f, 20f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 21.5f, 23f, 24.5f, 26f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 27.5f, 29f, 30.5f, 32f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 33.5f, 35f, 36.5f, 38f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 39.5f, 41f, 42.5f, 44f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 45.5f, 47f, 48.5f, 50f }, null, null)),

                Gear("HelmetBerserkerHood", RefinementKind.Armor, 1, 4, 13f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 15f, 17f, 19f, 21f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 22.5f, 24f, 25.5f, 27f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 28.5f, 30f, 31.5f, 33f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 34.5f, 36f, 37.5f, 39f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 40.5f, 42f, 43.5f, 45f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 46.5f, 48f, 49.5f, 51f }, null, null)),

                Gear("ArmorBerserkerChest", RefinementKind.Armor, 1, 4, 13f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 15f, 17f, 19f, 21f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 22.5f, 24f, 25.5f, 27f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 28.5f, 30f, 31.5f, 33f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 34.5f, 36f, 37.5f, 39f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 40.5f, 42f, 43.5f, 45f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 46.5f, 48f, 49.5f, 51f }, null, null)),

                Gear("ArmorBerserkerLegs", RefinementKind.Armor, 1, 4, 13f,
                    Band(2, "Upgrader2Armor", "Iron", 20, 5, new[] { 15f, 17f, 19f, 21f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 22.5f, 24f, 25.5f, 27f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 28.5f, 30f, 31.5f, 33f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 34.5f, 36f, 37.5f, 39f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 40.5f, 42f, 43.5f, 45f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 46.5f, 48f, 49.5f, 51f }, null, null)),

                Gear("HelmetRoot", RefinementKind.Armor, 2, 4, 14f,
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 16f, 18f, 20f, 22f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 41.5f, 43f, 44.5f, 46f }, null, null)),

                Gear("ArmorRootChest", RefinementKind.Armor, 2, 4, 14f,
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 16f, 18f, 20f, 22f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 41.5f, 43f, 44.5f, 46f }, null, null)),

                Gear("ArmorRootLegs", RefinementKind.Armor, 2, 4, 14f,
                    Band(3, "Upgrader3Armor", "Silver", 20, 5, new[] { 16f, 18f, 20f, 22f }, null, null),
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 23.5f, 25f, 26.5f, 28f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 29.5f, 31f, 32.5f, 34f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 35.5f, 37f, 38.5f, 40f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 41.5f, 43f, 44.5f, 46f }, null, null)),

                Gear("HelmetFenring", RefinementKind.Armor, 3, 4, 16f,
                    Band(4, "Upgrader4Armor", "LinenThread", 15, 10, new[] { 18f, 20f, 22f, 24f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 25.5f, 27f, 28.5f, 30f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 31.5f, 33f, 34.5f, 36f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 37.5f, 39f, 40.5f, 42f }, null, null)),

                Gear("ArmorFenringChest", RefinementKind.Armor, 3, 4, 16f,
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 18f, 20f, 22f, 24f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 25.5f, 27f, 28.5f, 30f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 31.5f, 33f, 34.5f, 36f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 37.5f, 39f, 40.5f, 42f }, null, null)),

                Gear("ArmorFenringLegs", RefinementKind.Armor, 3, 4, 16f,
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 10, new[] { 18f, 20f, 22f, 24f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 25.5f, 27f, 28.5f, 30f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 31.5f, 33f, 34.5f, 36f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 37.5f, 39f, 40.5f, 42f }, null, null)),

                Gear("ArmorBerserkerUndeadChest", RefinementKind.Armor, 4, 4, 24f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 26f, 28f, 30f, 32f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 33.5f, 35f, 36.5f, 38f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 39.5f, 41f, 42.5f, 44f }, null, null)),

                Gear("ArmorBerserkerUndeadLegs", RefinementKind.Armor, 4, 4, 24f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 26f, 28f, 30f, 32f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 33.5f, 35f, 36.5f, 38f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 39.5f, 41f, 42.5f, 44f }, null, null)),

                Gear("HelmetBerserkerUndead", RefinementKind.Armor, 4, 4, 18f,
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 20f, 22f, 24f, 26f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 27.5f, 29f, 30.5f, 32f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 33.5f, 35f, 36.5f, 38f }, null, null)),

                Gear("HelmetLox", RefinementKind.Armor, 4, 4, 22f,
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 24f, 26f, 28f, 30f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 16, 8, new[] { 31.5f, 33f, 34.5f, 36f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 37.5f, 39f, 40.5f, 42f }, null, null)),

                Gear("ArmorLoxChest", RefinementKind.Armor, 4, 4, 22f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 24f, 26f, 28f, 30f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 31.5f, 33f, 34.5f, 36f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 37.5f, 39f, 40.5f, 42f }, null, null)),

                Gear("ArmorLoxLegs", RefinementKind.Armor, 4, 4, 22f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 24f, 26f, 28f, 30f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 20, 10, new[] { 31.5f, 33f, 34.5f, 36f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 15, new[] { 37.5f, 39f, 40.5f, 42f }, null, null)),

                Gear("HelmetMage", RefinementKind.Armor, 5, 4, 22f,
                    Band(6, "Upgrader6Armor", "AskHide", 2, 0, new[] { 24f, 26f, 28f, 30f }, null, null),
                    Band(7, "Upgrader7Armor", "NornThread", 3, 2, new[] { 31.5f, 33f, 34.5f, 36f }, null, null)),

                Gear("ArmorMageChest", RefinementKind.Armor, 5, 4, 22f,
                    Band(6, "Upgrader6Armor", "AskHide", 10, 0, new[] { 24f, 26f, 28f, 30f }, null, null),
                    Band(7, "Upgrader7Armor", "NornThread", 5, 3, new[] { 31.5f, 33f, 34.5f, 36f }, null, null)),

                Gear("ArmorMageLegs", RefinementKind.Armor, 5, 4, 22f,
                    Band(6, "Upgrader6Armor", "AskHide", 10, 0, new[] { 24f, 26f, 28f, 30f }, null, null),
                    Band(7, "Upgrader7Armor", "NornThread", 5, 3, new[] { 31.5f, 33f, 34.5f, 36f }, null, null)),

                Gear("HelmetMage_Ashlands", RefinementKind.Armor, 6, 4, 25f,
                    Band(7, "Upgrader7Armor", "NornThread", 3, 2, new[] { 27f, 29f, 31f, 33f }, null, null)),

                Gear("ArmorMageChest_Ashlands", RefinementKind.Armor, 6, 4, 25f,
                    Band(7, "Upgrader7Armor", "NornThread", 5, 3, new[] { 27f, 29f, 31f, 33f }, null, null)),

                Gear("ArmorMageLegs_Ashlands", RefinementKind.Armor, 6, 4, 25f,
                    Band(7, "Upgrader7Armor", "NornThread", 5, 3, new[] { 27f, 29f, 31f, 33f }, null, null)),

                Gear("HelmetDNMage", RefinementKind.Armor, 7, 4, 28f,
                    Band(7, "Upgrader7Armor", "NornThread", 3, 2, new[] { 28.5f, 29f, 29.5f, 30f }, null, null)),

                Gear("ArmorDeepNorthMageChest", RefinementKind.Armor, 7, 4, 28f,
                    Band(7, "Upgrader7Armor", "NornThread", 5, 3, new[] { 28.5f, 29f, 29.5f, 30f }, null, null)),

                Gear("ArmorDeepNorthMagelegs", RefinementKind.Armor, 7, 4, 28f,
                    Band(7, "Upgrader7Armor", "NornThread", 5, 3, new[] { 28.5f, 29f, 29.5f, 30f }, null, null)),

                Gear("HelmetAshlandsMediumHood", RefinementKind.Armor, 6, 4, 34f,
                    Band(7, "Upgrader7Armor", "MooseHide", 5, 3, new[] { 36f, 38f, 40f, 42f }, null, null)),

                Gear("ArmorAshlandsMediumChest", RefinementKind.Armor, 6, 4, 34f,
                    Band(7, "Upgrader7Armor", "Gold", 12, 6, new[] { 36f, 38f, 40f, 42f }, null, null)),

                Gear("ArmorAshlandsMediumlegs", RefinementKind.Armor, 6, 4, 34f,
                    Band(7, "Upgrader7Armor", "Gold", 12, 6, new[] { 36f, 38f, 40f, 42f }, null, null)),

                Gear("HelmetDNMediumHood", RefinementKind.Armor, 7, 4, 40f,
                    Band(7, "Upgrader7Armor", "MooseHide", 5, 3, new[] { 40.5f, 41f, 41.5f, 42f }, null, null)),

                Gear("ArmorDeepNorthMediumChest", RefinementKind.Armor, 7, 4, 40f,
                    Band(7, "Upgrader7Armor", "Gold", 12, 6, new[] { 40.5f, 41f, 41.5f, 42f }, null, null)),

                Gear("ArmorDeepNorthMediumlegs", RefinementKind.Armor, 7, 4, 40f,
                    Band(7, "Upgrader7Armor", "Gold", 12, 6, new[] { 40.5f, 41f, 41.5f, 42f }, null, null))
            };
        }

        // ---- shields and capes -------------------------------------------------------

        private static RefinementItem[] CreateShields()
        {
            // Shield entries use maxQuality 3, four values per band and the Armor idols. Three
            // lines of shields share their later bands: ShieldWood and its siblings end on 155,
            // the buckler entries on 108, and the tower entries on 183. Each item's first band
            // steps toward that row with rounding. Example, ShieldBanded: value 54 and band 3
            // ending at 77 give a step of 5.75, so 59.75, 65.5, 71.25 and 77 are stored as 60, 66,
            // 71, 77. ShieldSerpentscale joins the tower row, reaching 125 at tier 4.
            return new[]
            {
                Gear("ShieldWood", RefinementKind.Shield, 0, 3, 18f,
                    Band(1, "Upgrader1Armor", "Bronze", 10, 5, new[] { 23f, 29f, 34f, 39f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 8, 4, new[] { 44f, 49f, 53f, 58f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 63f, 68f, 72f, 77f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 8, 4, new[] { 82f, 87f, 92f, 97f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 102f, 107f, 111f, 116f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 121f, 126f, 130f, 135f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 140f, 145f, 150f, 155f }, null, null)),

                Gear("ShieldBanded", RefinementKind.Shield, 2, 3, 54f,
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 60f, 66f, 71f, 77f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 8, 4, new[] { 82f, 87f, 92f, 97f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 102f, 107f, 111f, 116f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 121f, 126f, 130f, 135f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 140f, 145f, 150f, 155f }, null, null)),

                Gear("ShieldSilver", RefinementKind.Shield, 3, 3, 72f,
                    Band(4, "Upgrader4Armor", "BlackMetal", 8, 4, new[] { 78f, 85f, 91f, 97f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 102f, 107f, 111f, 116f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 121f, 126f, 130f, 135f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 140f, 145f, 150f, 155f }, null, null)),

                Gear("ShieldBlackmetal", RefinementKind.Shield, 4, 3, 90f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 97f, 103f, 110f, 116f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 121f, 126f, 130f, 135f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 140f, 145f, 150f, 155f }, null, null)),

                Gear("ShieldCarapace", RefinementKind.Shield, 5, 3, 108f,
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 115f, 122f, 128f, 135f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 140f, 145f, 150f, 155f }, null, null)),

                Gear("ShieldFlametal", RefinementKind.Shield, 6, 3, 126f,
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 133f, 141f, 148f, 155f }, null, null)),

                Gear("ShieldGold", RefinementKind.Shield, 7, 3, 144f,
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 147f, 150f, 152f, 155f }, null, null)),

                Gear("ShieldRoots", RefinementKind.Shield, 2, 3, 60f,
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 64f, 69f, 73f, 77f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 8, 4, new[] { 82f, 87f, 92f, 97f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 102f, 107f, 111f, 116f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 121f, 126f, 130f, 135f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 15, 8, new[] { 140f, 145f, 150f, 155f }, null, null)),

                Gear("ShieldBronzeBuckler", RefinementKind.Shield, 1, 3, 28f,
                    Band(2, "Upgrader2Armor", "Iron", 10, 5, new[] { 32f, 36f, 39f, 43f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 48f, 52f, 57f, 61f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 8, 4, new[] { 65f, 70f, 74f, 78f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 83f, 88f, 92f, 97f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 98f, 100f, 101f, 102f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 10, 5, new[] { 104f, 105f, 107f, 108f }, null, null)),

                Gear("ShieldIronBuckler", RefinementKind.Shield, 2, 3, 40f,
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 45f, 51f, 56f, 61f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 8, 4, new[] { 65f, 70f, 74f, 78f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 16, 8, new[] { 83f, 88f, 92f, 97f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 98f, 100f, 101f, 102f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 10, 5, new[] { 104f, 105f, 107f, 108f }, null, null)),

                Gear("ShieldCarapaceBuckler", RefinementKind.Shield, 5, 3, 90f,
                    Band(6, "Upgrader6Armor", "FlametalNew", 8, 4, new[] { 93f, 96f, 99f, 102f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 10, 5, new[] { 104f, 105f, 107f, 108f }, null, null)),

                Gear("ShieldGoldBuckler", RefinementKind.Shield, 7, 3, 100f,
                    Band(7, "Upgrader7Armor", "Gold", 10, 5, new[] { 102f, 104f, 106f, 108f }, null, null)),

                Gear("ShieldWoodTower", RefinementKind.Shield, 0, 3, 22f,
                    Band(1, "Upgrader1Armor", "BoneFragments", 10, 5, new[] { 28f, 35f, 41f, 47f }, null, null),
                    Band(2, "Upgrader2Armor", "Iron", 10, 5, new[] { 53f, 58f, 64f, 69f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 76f, 83f, 90f, 97f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 10, 4, new[] { 104f, 111f, 118f, 125f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 130f, 135f, 139f, 144f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 10, 4, new[] { 149f, 154f, 158f, 163f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 168f, 173f, 178f, 183f }, null, null)),

                Gear("ShieldBoneTower", RefinementKind.Shield, 1, 3, 44f,
                    Band(2, "Upgrader2Armor", "Iron", 10, 5, new[] { 50f, 57f, 63f, 69f }, null, null),
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 76f, 83f, 90f, 97f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 10, 4, new[] { 104f, 111f, 118f, 125f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 130f, 135f, 139f, 144f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 10, 4, new[] { 149f, 154f, 158f, 163f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 168f, 173f, 178f, 183f }, null, null)),

                Gear("ShieldIronTower", RefinementKind.Shield, 2, 3, 64f,
                    Band(3, "Upgrader3Armor", "Silver", 8, 4, new[] { 72f, 81f, 89f, 97f }, null, null),
                    Band(4, "Upgrader4Armor", "BlackMetal", 10, 4, new[] { 104f, 111f, 118f, 125f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 130f, 135f, 139f, 144f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 10, 4, new[] { 149f, 154f, 158f, 163f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 168f, 173f, 178f, 183f }, null, null)),

                Gear("ShieldBlackmetalTower", RefinementKind.Shield, 4, 3, 116f,
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 123f, 130f, 137f, 144f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 10, 4, new[] { 149f, 154f, 158f, 163f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 168f, 173f, 178f, 183f }, null, null)),

                Gear("ShieldFlametalTower", RefinementKind.Shield, 6, 3, 152f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 160f, 168f, 175f, 183f }, null, null)),

                Gear("ShieldGoldTower", RefinementKind.Shield, 7, 3, 170f,
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 173f, 177f, 180f, 183f }, null, null)),

                Gear("ShieldSerpentscale", RefinementKind.Shield, 3, 3, 72f,
                    Band(4, "Upgrader4Armor", "BlackMetal", 10, 4, new[] { 85f, 99f, 112f, 125f }, null, null),
                    Band(5, "Upgrader5Armor", "Carapace", 20, 10, new[] { 130f, 135f, 139f, 144f }, null, null),
                    Band(6, "Upgrader6Armor", "FlametalNew", 10, 4, new[] { 149f, 154f, 158f, 163f }, null, null),
                    Band(7, "Upgrader7Armor", "Gold", 20, 10, new[] { 168f, 173f, 178f, 183f }, null, null))
            };
        }

        /// <summary>
        /// Capes are added through Gear like armour, so they carry zero block and default shares,
        /// but each has only a single band.
        /// </summary>
        private static RefinementItem[] CreateCapes()
        {
            // Every cape band sits at the cape's own tier and holds two values, not four. Most
            // capes start at value 4 and their band lists 5 and 6; CapeAsh, CapeDeepNorth and
            // CapeDeepNorthMage start at 18, with 20 and 22. The idol number matches the band tier
            // here too, down to "Upgrader0Armor" for the tier-0 CapeDeerHide.
            return new[]
            {
                Gear("CapeDeerHide", RefinementKind.Cape, 0, 4, 4f,
                    Band(0, "Upgrader0Armor", "DeerHide", 4, 4, new[] { 5f, 6f }, null, null)),
                Gear("CapeTrollHide", RefinementKind.Cape, 1, 4, 4f,
                    Band(1, "Upgrader1Armor", "TrollHide", 10, 5, new[] { 5f, 6f }, null, null)),
                Gear("CapeWolf", RefinementKind.Cape, 3, 4, 4f,
                    Band(3, "Upgrader3Armor", "WolfPelt", 6, 4, new[] { 5f, 6f }, null, null)),
                Gear("CapeLox", RefinementKind.Cape, 4, 4, 4f,
                    Band(4, "Upgrader4Armor", "LoxPelt", 6, 2, new[] { 5f, 6f }, null, null)),
                Gear("CapeLinen", RefinementKind.Cape, 4, 4, 4f,
                    Band(4, "Upgrader4Armor", "LinenThread", 20, 4, new[] { 5f, 6f }, null, null)),
                Gear("CapeFeather", RefinementKind.Cape, 5, 4, 4f,
                    Band(5, "Upgrader5Armor", "Eitr", 20, 3, new[] { 5f, 6f }, null, null)),
                Gear("CapeAsksvin", RefinementKind.Cape, 6, 4, 4f,
                    Band(6, "Upgrader6Armor", "AskHide", 6, 2, new[] { 5f, 6f }, null, null)),
                Gear("CapeAsh", RefinementKind.Cape, 6, 4, 18f,
                    Band(6, "Upgrader6Armor", "AskHide", 6, 2, new[] { 20f, 22f }, null, null)),
                Gear("CapeDeepNorth", RefinementKind.Cape, 7, 4, 18f,
                    Band(7, "Upgrader7Armor", "MooseHide", 6, 3, new[] { 20f, 22f }, null, null)),
                Gear("CapeDeepNorthMage", RefinementKind.Cape, 7, 4, 18f,
                    Band(7, "Upgrader7Armor", "NornThread", 2, 1, new[] { 20f, 22f }, null, null))
            };
        }

        /// <summary>
        /// Staves are built only through Staff, so each gets kind Staff, a StaffEffect and a single
        /// band.
        /// </summary>
        private static RefinementItem[] CreateStaves()
        {
            // Each staff's band sits one tier above the staff, except for tier-7 staves, whose
            // band is tier 7, and each band holds two values. Entries with StaffEffect.SpellLevel
            // start at value 4 and list 5 and 6. Those with SummonHealth, RootDamage or
            // ChannelDamage start at 1 and list 1.05 and 1.1. The Staff signature admits only one
            // RefinementBand, so giving a staff a second band means changing Staff itself, not
            // just this table.
            return new[]
            {
                Staff("StaffFireball", 5, 4, StaffEffect.SpellLevel, 4f,
                    Band(6, "Upgrader6Weapon", "ProustitePowder", 8, 1, new[] { 5f, 6f }, null, null)),
                Staff("StaffIceShards", 5, 4, StaffEffect.SpellLevel, 4f,
                    Band(6, "Upgrader6Weapon", "FlametalNew", 4, 2, new[] { 5f, 6f }, null, null)),
                Staff("StaffShield", 5, 4, StaffEffect.SpellLevel, 4f,
                    Band(6, "Upgrader6Weapon", "FlametalNew", 3, 3, new[] { 5f, 6f }, null, null)),

                Staff("StaffSkeleton", 5, 4, StaffEffect.SummonHealth, 1f,
                    Band(6, "Upgrader6Weapon", "FlametalNew", 3, 3, new[] { 1.05f, 1.1f }, null, null)),

                Staff("StaffLightning", 6, 4, StaffEffect.SpellLevel, 4f,
                    Band(7, "Upgrader7Weapon", "Gold", 10, 5, new[] { 5f, 6f }, null, null)),
                Staff("StaffClusterbomb", 6, 4, StaffEffect.SpellLevel, 4f,
                    Band(7, "Upgrader7Weapon", "Gold", 10, 5, new[] { 5f, 6f }, null, null)),

                Staff("StaffGreenRoots", 6, 4, StaffEffect.RootDamage, 1f,
                    Band(7, "Upgrader7Weapon", "NornThread", 5, 2, new[] { 1.05f, 1.1f }, null, null)),
                Staff("StaffRedTroll", 6, 4, StaffEffect.SummonHealth, 1f,
                    Band(7, "Upgrader7Weapon", "NornThread", 5, 2, new[] { 1.05f, 1.1f }, null, null)),

                Staff("StaffThunderBlood", 7, 4, StaffEffect.SpellLevel, 4f,
                    Band(7, "Upgrader7Weapon", "Gold", 10, 5, new[] { 5f, 6f }, null, null)),
                Staff("StaffOrbofAhri", 7, 4, StaffEffect.ChannelDamage, 1f,
                    Band(7, "Upgrader7Weapon", "Gold", 10, 5, new[] { 1.05f, 1.1f }, null, null)),

                Staff("StaffFrostOrbs", 7, 4, StaffEffect.SpellLevel, 4f,
                    Band(7, "Upgrader7Weapon", "NornThread", 5, 2, new[] { 5f, 6f }, null, null)),
                Staff("StaffSpiritCaller", 7, 4, StaffEffect.SummonHealth, 1f,
                    Band(7, "Upgrader7Weapon", "NornThread", 5, 2, new[] { 1.05f, 1.1f }, null, null))
            };
        }
    }
}
