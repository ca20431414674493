/*
 * Enumerations naming the equipment kinds, idol regions and staff effects used for forge
 * refinement; members have no explicit values.
 */
namespace FenvoBex.ForgeRefinement
{
    internal enum RefinementKind
    {
        Melee,
        Bow,
        Crossbow,
        Pickaxe,
        Armor,
        Shield,
        Cape,
        Staff
    }

    internal enum IdolRegion
    {
        Unchanged,
        Ashlands,
        DeepNorth
    }

    internal enum StaffEffect
    {
        None,
        SpellLevel,
        SummonHealth,
        RootDamage,
        ChannelDamage
    }
}
