// Stand-in for the game's Recipe class (the host game's assembly, not available here).
using UnityEngine;

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public bool m_noCraftOnlyUpgrade;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public int m_listSortWeight = 100;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}
