// Stand-in for the game's ZDOVars hash table (the host game's assembly, not available here).
public static class ZDOVars
{
    public static int s_fuel = "fuel".GetStableHashCode();
    public static int s_growStart = "GrowStart".GetStableHashCode();
    public static int s_pickedTime = "picked_time".GetStableHashCode();
    public static int s_plantTime = "plantTime".GetStableHashCode();
    public static int s_randomSkillFactor = "RandomSkillFactor".GetStableHashCode();
    public static int s_cheated = "cheated".GetStableHashCode();
    public static int s_stack = "stack".GetStableHashCode();
    public static int s_durability = "durability".GetStableHashCode();
    public static int s_quality = "quality".GetStableHashCode();
    public static int s_variant = "variant".GetStableHashCode();
    public static int s_crafterID = "crafterID".GetStableHashCode();
    public static int s_crafterName = "crafterName".GetStableHashCode();
    public static int s_dataCount = "dataCount".GetStableHashCode();
}
