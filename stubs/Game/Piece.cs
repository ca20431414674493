// Stand-in for the game's Piece class (the host game's assembly, not available here).
using System;
using UnityEngine;

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, Building, Furniture }

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;

        public int GetAmount(int qualityLevel) => qualityLevel <= 1 || m_upgraderResource ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public bool m_waterPiece;
    public bool m_noInWater;
    public float m_spaceRequirement;

    private ZNetView m_nview;
    private long m_creator;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        m_creator = uid;
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
        {
            m_nview.GetZDO().Set("creator".GetStableHashCode(), uid);
        }
    }

    public long GetCreator()
    {
        if (m_nview != null && m_nview.IsValid())
        {
            return m_nview.GetZDO().GetLong("creator".GetStableHashCode(), 0L);
        }
        return m_creator;
    }

    public bool IsPlacedByPlayer() => GetCreator() != 0L;

    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;

    /// <summary>
    /// Empty in this stub.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnPlaced()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        foreach (Requirement requirement in m_resources)
        {
            if (requirement.m_resItem == null || !requirement.m_recover) continue;
            for (int i = 0; i < requirement.m_amount; i++)
            {
                UnityEngine.Object.Instantiate(requirement.m_resItem.gameObject, transform.position + Vector3.up, Quaternion.identity);
            }
        }
    }
}
