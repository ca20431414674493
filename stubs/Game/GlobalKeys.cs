// Stand-in for the game's GlobalKeys world-key enum (the host game's assembly, not available here).
public enum GlobalKeys
{
    NoBuildCost,
    NoCraftCost
}
