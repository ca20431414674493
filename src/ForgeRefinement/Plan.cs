/*
 * Holds the forge refinement data. Each RefinementItem has base stats and an ordered list of
 * bands, one per tier, and each band has per-rank values. A RefinementRank names a tier and a
 * 1-based rank within that tier's band. The item methods find the band for a rank by tier, step to
 * the next rank across bands in array order, and turn band values into bonuses over the item's own
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenvoBex.ForgeRefinement
{
    /// <summary>
    /// Normalizes the damage weights so they sum to 1; weights of 2 slash and 2 pierce become 0.5
    /// each. The constructor throws when the sum is zero or less.
    /// </summary>
    internal struct DamageShares
    {
        public readonly float Blunt;
        public readonly float Slash;
        public readonly float Pierce;
        public readonly float Frost;
        public readonly float Lightning;
        public readonly float Pickaxe;
        public DamageShares(float blunt, float slash, float pierce, float frost, float lightning, float pickaxe)
        {
            float sum = blunt + slash + pierce + frost + lightning + pickaxe;
            if (sum <= 0f) throw new ArgumentException("A refinement bonus needs at least one damage type.");
            Blunt = blunt / sum; Slash = slash / sum; Pierce = pierce / sum;
            Frost = frost / sum; Lightning = lightning / sum; Pickaxe = pickaxe / sum;
        }
    }
    internal sealed class RefinementBand
    {
        /// <summary>
        /// Indexed by rank minus 1. _stamina holds one or two entries and may be null, and _block,
        /// when present, has one entry per rank.
        /// </summary>
        private readonly float[] _values;
        private readonly float[] _stamina;
        private readonly float[] _block;
        public RefinementBand(int tier, string idol, string resource, int firstCost, int laterCost,
            float[] values, float[] stamina, float[] block)
        {
            if (values == null || values.Length == 0)
                throw new ArgumentException("A band has at least one rank value.", "values");
            if (block != null && block.Length != values.Length)
                throw new ArgumentException("A band has one block value per rank.", "block");
            Tier = tier; Idol = idol; Resource = resource; FirstCost = firstCost; LaterCost = laterCost;
            _values = values; _stamina = stamina; _block = block;
        }
        public int Tier { get; }
        public string Idol { get; }
        public string Resource { get; }
        public int FirstCost { get; }
        public int LaterCost { get; }
        public int Ranks { get { return _values.Length; } }
        public bool ChangesStamina { get { return _stamina != null; } }
        public bool ChangesBlock { get { return _block != null; } }
        /// <summary>
        /// Rank 1 costs FirstCost, and every other rank, including out-of-range ones, costs
        /// LaterCost.
        /// </summary>
        public int ResourceCost(int rank) { return rank == 1 ? FirstCost : LaterCost; }
        /// <summary>
        /// Ranks are 1-based, so a rank outside 1..Ranks throws an index exception.
        /// </summary>
        public float Value(int rank) { return _values[rank - 1]; }
        public float Block(int rank) { return _block != null ? _block[rank - 1] : 0f; }
        public float Stamina(bool secondary)
        {
            if (_stamina == null || _stamina.Length == 0) return 0f;
            // A secondary request uses the second entry when there is one and falls back to the
            // first otherwise.
            return !secondary || _stamina.Length <= 1 ? _stamina[0] : _stamina[1];
        }
    }

    internal sealed class RefinementItem
    {
        private readonly RefinementBand[] _bands;
        public RefinementItem(string prefab, RefinementKind kind, int tier, int maxQuality,
            float value, float block, DamageShares shares, RefinementBand[] bands)
            : this(prefab, kind, tier, maxQuality, value, block, shares, StaffEffect.None, bands)
        {
        }
        public RefinementItem(string prefab, RefinementKind kind, int tier, int maxQuality,
            float value, float block, DamageShares shares, StaffEffect effect, RefinementBand[] bands)
        {
            if (bands == null || bands.Length == 0)
                throw new ArgumentException("A refinable item has at least one band.", "bands");
            // A staff must have an effect, and any other kind must have StaffEffect.None.
            if ((kind == RefinementKind.Staff) != (effect != StaffEffect.None))
                throw new ArgumentException("Staves, and only staves, have a staff effect.", "effect");
            Prefab = prefab;
            Kind = kind;
			Tier = tier;
            MaxQuality = maxQuality;
            Value = value;
            Block = block;
            Shares = shares;
            Effect = effect;
            _bands = bands;
        }
        public string Prefab { get; }
        public RefinementKind Kind { get; }
        public int Tier { get; }
        public int MaxQuality { get; }
        public float Value { get; }
        public float Block { get; }
        public DamageShares Shares { get; }
        public StaffEffect Effect { get; }
        /// <summary>
        /// Returns a read-only wrapper, so callers cannot replace bands in the array.
        /// </summary>
        public IList<RefinementBand> Bands { get { return Array.AsReadOnly(_bands); } }
        public bool IsWeapon
        {
            get
            {
                return Kind == RefinementKind.Melee ||
                    Kind == RefinementKind.Bow ||
                    Kind == RefinementKind.Crossbow ||
                    Kind == RefinementKind.Pickaxe;
            }
        }

        /// <summary>
        /// Capes and staves show "Level n" in place of a tier label.
        /// </summary>
        public bool HasLevels { get { return Kind == RefinementKind.Cape || Kind == RefinementKind.Staff; } }
        /// <summary>
        /// Returns the first band with the given tier, or null when the item has none.
        /// </summary>
        public RefinementBand GetBand(int tier)
        {
            foreach (RefinementBand band in _bands)
                if (band.Tier == tier) return band;
            return null;
        }
        public bool IsValid(RefinementRank rank)
        {
            RefinementBand band = GetBand(rank.Tier);
            return band != null && rank.Rank >= 1 && rank.Rank <= band.Ranks;
        }
        public string RankLabel(RefinementRank rank)
        {
            return HasLevels ? "Level " + rank.Rank.ToString(CultureInfo.InvariantCulture) : rank.Label;
        }
        /// <summary>
        /// Counts the ranks of all earlier bands and adds the current rank. With bands of 4 and 3
        /// ranks, rank 2 of the second band gives 6. A tier the item lacks gives 0.
        /// </summary>
        public int ForgeLevels(RefinementRank rank)
        {
            int levels = 0;
            foreach (RefinementBand band in _bands)
            {
                if (band.Tier == rank.Tier) return levels + rank.Rank;
                levels += band.Ranks;
            }
            return 0;
        }
        /// <summary>
        /// With no current rank, this starts at rank 1 of the first band. Otherwise it moves up
        /// within the band, or to rank 1 of the following band in array order. It returns false at
        /// the last rank or when the rank is invalid.
        /// </summary>
        public bool TryGetNext(RefinementRank? current, out RefinementRank next)
        {
            next = default(RefinementRank);
            if (!current.HasValue)
            {
                next = new RefinementRank(_bands[0].Tier, 1);
                return true;
            }
            RefinementRank rank = current.Value;
            if (!IsValid(rank)) return false;
            if (rank.Rank < GetBand(rank.Tier).Ranks)
            {
                next = new RefinementRank(rank.Tier, rank.Rank + 1);
                return true;
            }
            for (int i = 0; i < _bands.Length - 1; i++)
            {
                if (_bands[i].Tier == rank.Tier)
                {
                    next = new RefinementRank(_bands[i + 1].Tier, 1);
                    return true;
                }
            }
            return false;
        }
        public float ValueBonus(RefinementRank rank)
        {
            RefinementBand band = GetBand(rank.Tier);
            // The band value minus the item's base value, which can be negative. An unknown tier
            // gives 0.
            return band == null ? 0f : band.Value(rank.Rank) - Value;
        }

        public int SpellLevelBonus(RefinementRank rank)
        {
            // Math.Round uses banker's rounding, so a bonus of 2.5 gives 2 and 1.5 gives 2.
            return Effect == StaffEffect.SpellLevel
                ? (int)Math.Round(ValueBonus(rank))
                : 0;
        }

        public float EffectFactor(RefinementRank rank)
        {
            RefinementBand band = GetBand(rank.Tier);
            // Returns a multiplier, which stays at 1 when the effect is not scaled by band values.
            if (band == null || Effect == StaffEffect.None || Effect == StaffEffect.SpellLevel) return 1f;
            return band.Value(rank.Rank);
        }
        public float BlockBonus(RefinementRank rank)
        {
            RefinementBand band = GetBand(rank.Tier);
            // Only an increase counts, so a band block value below the base gives 0.
            return band != null && band.ChangesBlock && band.Block(rank.Rank) > Block
                ? band.Block(rank.Rank) - Block : 0f;
        }
        public float RefinedStamina(RefinementRank rank, float ownStamina, bool secondary)
        {
            RefinementBand band = GetBand(rank.Tier);
            // Stamina of zero or less is returned as it is. Otherwise the band can only raise it:
            // an own stamina of 10 with a band value of 6 stays 10.
            if (band == null || !band.ChangesStamina || ownStamina <= 0f) return ownStamina;
            return Math.Max(ownStamina, band.Stamina(secondary));
        }
    }

    internal struct RefinementRank : IEquatable<RefinementRank>
    {
        public const int RanksPerBand = 4;

        private static readonly string[] s_tierNames =
        {
            "Wooden", "Bronze", "Iron", "Silver", "Black Metal", "Black Marble", "Flametal", "Bloodgold"
        };
        private static readonly string[] s_roman = { "I", "II", "III", "IV" };

        public RefinementRank(int tier, int rank) { Tier = tier; Rank = rank; }
        public int Tier { get; }
        public int Rank { get; }
        /// <summary>
        /// An out-of-range tier or rank shows "?"; tier 2 rank 3 reads "Iron III".
        /// </summary>
        public string Label
        {
            get
            {
                string tier = Tier >= 0 && Tier < s_tierNames.Length ? s_tierNames[Tier] : "?";
                string rank = Rank >= 1 && Rank <= s_roman.Length ? s_roman[Rank - 1] : "?";
                return tier + " " + rank;
            }
        }

        public string Serialize()
        {
            return Tier.ToString(CultureInfo.InvariantCulture) + ":" + Rank.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// NumberStyles.None rejects signs and spaces, and ":5" and "3:" fail. Values are not
        /// range-checked, so callers need IsValid.
        /// </summary>
        public static bool TryParse(string value, out RefinementRank rank)
        {
            rank = default(RefinementRank);
            if (string.IsNullOrEmpty(value)) return false;
            int colon = value.IndexOf(':');
            if (colon <= 0 || colon == value.Length - 1) return false;
            int tier, number;
            if (!int.TryParse(value.Substring(0, colon), NumberStyles.None, CultureInfo.InvariantCulture, out tier) ||
                !int.TryParse(value.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture, out number)) return false;
            rank = new RefinementRank(tier, number);
            return true;
        }

        public bool Equals(RefinementRank other) { return Tier == other.Tier && Rank == other.Rank; }
        public override bool Equals(object obj) { return obj is RefinementRank && Equals((RefinementRank)obj); }
        /// <summary>
        /// Distinct for ranks 0 to 7 within a tier.
        /// </summary>
        public override int GetHashCode() { return Tier * 8 + Rank; }
        public override string ToString() { return Serialize(); }
    }
}
