using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenvoBex.ForgeRefinement
{
    /// <summary>
    /// Loot retargeting of the upgrade token family for the containers listed in
    /// RetargetedSources, plus stack scaling for their drops.
    /// </summary>
    internal static class IdolDrops
    {
        public const int Multiplier = 3;

        public static IEnumerable<string> RetargetedSources => s_regions.Keys;

        /// <summary>
        /// The region a source container belongs to, or Unchanged when it is not retargeted.
        /// </summary>
        public static IdolRegion RegionOf(string sourcePrefab) =>
            sourcePrefab != null && s_regions.TryGetValue(sourcePrefab, out var region) ? region : IdolRegion.Unchanged;

        private const string IdolPrefix = "Upgrader";
        private const string BattleSuffix = "Weapon";
        private const string ProtectionSuffix = "Armor";

        private const int BlackMarble = 5;
        private const int Flametal = 6;
        private const int Bloodgold = 7;

        /// <summary>
        /// Parses "Upgrader" + a tier digit 0-7 + "Weapon" or "Armor", matched exactly.
        /// </summary>
        public static bool TryParseIdol(string prefab, out int tier, out bool battle)
        {
            // The outputs are set before any early return, so a failed parse always leaves tier at
            // -1.
            tier = -1;
            battle = false;
            // The length check guarantees a tier character exists at the prefix length before it
            // is read.
            if (prefab == null || prefab.Length < IdolPrefix.Length + 2 ||
                !prefab.StartsWith(IdolPrefix, StringComparison.Ordinal))
                return false;

            var digit = prefab[IdolPrefix.Length];
            if (digit < '0' || digit > '7') return false;

            // Only one tier character is read, so a two-digit tier fails here because its second
            // digit stays in the suffix.
            var suffix = prefab.Substring(IdolPrefix.Length + 1);
            if (suffix == BattleSuffix)
                battle = true;
            else if (suffix != ProtectionSuffix)
                return false;

            tier = digit - '0';
            return true;
        }

        public static bool IsIdol(string prefab) => TryParseIdol(prefab, out _, out _);

        /// <summary>The prefab name for a tier and kind.</summary>
        public static string IdolPrefab(int tier, bool battle) =>
            IdolPrefix + tier.ToString(CultureInfo.InvariantCulture) + (battle ? BattleSuffix : ProtectionSuffix);

        /// <summary>
        /// The replacement prefab for one loot entry, or null when the entry must drop nothing.
        /// </summary>
        public static string Retarget(IdolRegion region, string prefab)
        {
            if (region == IdolRegion.Unchanged || !TryParseIdol(prefab, out var tier, out var battle))
                return prefab;

            // Ashlands moves tier 5 to 6 and tier 6 to 7. Every other retargeted region falls
            // through to the rules below, which drop tier 7 and move tier 6 to 7.
            if (region == IdolRegion.Ashlands)
            {
                if (tier != BlackMarble && tier != Flametal) return prefab;
                return IdolPrefab(tier + 1, battle);
            }

            if (tier == Bloodgold) return null;
            if (tier != Flametal) return prefab;
            return IdolPrefab(Bloodgold, battle);
        }

        /// <summary>
        /// The retargeted table when any entry changes, else null.
        /// </summary>
        public static string[] RetargetTable(IdolRegion region, IReadOnlyList<string> items)
        {
            if (region == IdolRegion.Unchanged || items == null) return null;
            var result = new string[items.Count];
            // A retarget into a token already in the table is dropped instead of duplicated.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            var changed = false;
            for (var i = 0; i < items.Count; i++)
            {
                var retarget = Retarget(region, items[i]);
                // Unchanged tokens also enter the set, so a later repeat of any token becomes
                // null, not only a retarget, and the first occurrence wins. For example, a
                // DeepNorth table of Upgrader6Armor then Upgrader7Armor yields Upgrader7Armor then
                // null.
                if (retarget != null && IsIdol(retarget) && !seen.Add(retarget)) retarget = null;
                result[i] = retarget;
                changed |= !string.Equals(retarget, items[i], StringComparison.Ordinal);
            }
            // Null lets the caller leave the table as it is when no entry changed.
            return changed ? result : null;
        }

        /// <summary>
        /// Scales a stack, capped at the item's max stack size (at least 1).
        /// </summary>
        public static int ScaleStack(int stack, int maxStack) =>
            Math.Min(stack * Multiplier, Math.Max(maxStack, 1));

        /// <summary>
        /// Keys must match prefab names exactly, including case.
        /// </summary>
        private static readonly Dictionary<string, IdolRegion> s_regions =
            new Dictionary<string, IdolRegion>(StringComparer.Ordinal)
            {
                ["TreasureChest_ashland_stone"] = IdolRegion.Ashlands,
                ["TreasureChest_charredfortress"] = IdolRegion.Ashlands,
                ["ashland_pot1_green"] = IdolRegion.Ashlands,
                ["ashland_pot1_red"] = IdolRegion.Ashlands,
                ["ashland_pot2_green"] = IdolRegion.Ashlands,
                ["ashland_pot2_red"] = IdolRegion.Ashlands,
                ["ashland_pot3_green"] = IdolRegion.Ashlands,
                ["ashland_pot3_red"] = IdolRegion.Ashlands,
                ["morgenhole_pile"] = IdolRegion.Ashlands,
                ["TreasureChest_deepnorth_village"] = IdolRegion.DeepNorth,
                ["Morkhalla_ChestAncient"] = IdolRegion.DeepNorth,
                ["TreasureChest_morkhalla"] = IdolRegion.DeepNorth,
                ["loot_deepNorth_TimberHall"] = IdolRegion.DeepNorth,
                ["shipwreck_vikingship_chest"] = IdolRegion.DeepNorth,
            };
    }
}
