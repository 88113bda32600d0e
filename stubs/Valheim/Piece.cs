// Stand-in for the game: a buildable piece, with its cost and its builder.
using System;
using UnityEngine;

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public int m_extraAmountOnlyOneIngredient;
        public bool m_recover = true;
        public bool m_upgraderResource;

        /// <summary>The amount needed at a quality level: the base amount at level one, the per-level amount above it.</summary>
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public string m_name = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;
    private ZNetView m_nview;
    private long m_creator;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void SetCreator(long creator)
    {
        m_creator = creator;
        if (m_nview != null && m_nview.IsValid())
            m_nview.GetZDO().Set(ZDOVars.s_creator, creator);
    }

    public long GetCreator() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong(ZDOVars.s_creator, m_creator) : m_creator;

    public bool IsPlacedByPlayer() => GetCreator() != 0L;

    /// <summary>The global key that lets this piece be built for free.</summary>
    public GlobalKeys FreeBuildKey() => GlobalKeys.NoBuildCost;

    /// <summary>Drops the resources a destroyed piece gives back, at its position.</summary>
    public void DropResources()
    {
        foreach (Requirement requirement in m_resources)
        {
            if (requirement.m_resItem == null || !requirement.m_recover)
                continue;
            ItemDrop.ItemData data = requirement.m_resItem.m_itemData.Clone();
            ItemDrop.DropItem(data, requirement.m_amount, transform.position + Vector3.up, Quaternion.identity);
        }
    }
}
