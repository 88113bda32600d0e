// Stand-in for the game: an item lying in the world, with the item data every inventory holds.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour, Hoverable, Interactable
{
    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None, Material, Consumable, OneHandedWeapon, Bow, Shield, Helmet, Chest, Ammo, Legs, Hands, Trophy,
            TwoHandedWeapon, Torch, Misc, Shoulder, Utility, Tool, Attach, Fish, TwoHandedWeaponLeft, AmmoNonEquipable, Trinket, Attach_Atgeir
        }

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public int m_value;
            public bool m_questItem;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public string m_ammoType = "";
            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public PieceTable m_buildPieces;
            public StatusEffect m_consumeStatusEffect;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public Vector2i m_gridPos;
        public bool m_equipped;
        public bool m_pickedUp;
        public bool m_cheated;
        public long m_crafterID;
        public string m_crafterName = "";
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public Sprite GetIcon() => m_shared.m_icons.Length == 0 ? null : m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];

        public float GetWeight() => m_shared.m_weight * m_stack;

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;

        public float GetDurabilityPercentage()
        {
            float max = GetMaxDurability();
            return max == 0f ? 1f : Mathf.Clamp01(m_durability / max);
        }

        /// <summary>
        /// Only the localized name and a stack count. The game's tooltip also lists weight,
        /// durability, value and other stats.
        /// </summary>
        public string GetTooltip(int stackOverride = -1) => Localization.instance.Localize(m_shared.m_name) + "\n" + (stackOverride < 0 ? m_stack : stackOverride);
    }

    private static readonly List<ItemDrop> s_instances = new List<ItemDrop>();

    public ItemData m_itemData = new ItemData();
    public bool m_autoPickup = true;
    private ZNetView m_nview;
    private bool m_haveAutoStacked;
    private float m_spawnTime;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = Time.time;
        if (m_itemData.m_dropPrefab == null)
            m_itemData.m_dropPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject)) : null;
        if (m_itemData.m_dropPrefab == null)
            m_itemData.m_dropPrefab = gameObject;
        s_instances.Add(this);
        if (m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetLong(ZDOVars.s_spawnTime) == 0L)
            m_nview.GetZDO().Set(ZDOVars.s_spawnTime, ZNet.instance.GetTime().Ticks);
        Save();
    }

    private void OnDestroy()
    {
        s_instances.Remove(this);
    }

    private void Start()
    {
        AutoStackItems();
    }

    /// <summary>Merges nearby lying items of the same kind into this one.</summary>
    private void AutoStackItems()
    {
        if (m_haveAutoStacked || m_nview == null || !m_nview.IsValid())
            return;
        m_haveAutoStacked = true;
        foreach (ItemDrop other in s_instances.ToArray())
        {
            if (other == this || other == null || m_itemData.m_stack >= m_itemData.m_shared.m_maxStackSize)
                continue;
            if (other.m_itemData.m_shared.m_name != m_itemData.m_shared.m_name || other.m_itemData.m_quality != m_itemData.m_quality
                || Vector3.Distance(other.transform.position, transform.position) > 4f)
                continue;
            int moved = Mathf.Min(other.m_itemData.m_stack, m_itemData.m_shared.m_maxStackSize - m_itemData.m_stack);
            SetStack(m_itemData.m_stack + moved);
            if (moved >= other.m_itemData.m_stack)
                ZNetScene.instance.Destroy(other.gameObject);
            else
                other.SetStack(other.m_itemData.m_stack - moved);
        }
    }

    /// <summary>Called when the player drops the item out of the bag.</summary>
    public void OnPlayerDrop()
    {
        m_autoPickup = false;
    }

    public bool IsPiece() => GetComponent<Piece>() != null;

    /// <summary>
    /// Always false in this stub. The game checks whether the item lies in tar, and a tarred item
    /// cannot be picked up.
    /// </summary>
    public bool InTar() => false;

    /// <summary>The item may be picked up once it has lain half a second, or at once when the delay is waived.</summary>
    public bool CanPickup(bool autoPickupDelay = true) => m_nview == null || !m_nview.IsValid() || !autoPickupDelay || Time.time - m_spawnTime > 0.5f;

    public void RequestOwn()
    {
        if (m_nview != null && m_nview.IsValid())
            m_nview.ClaimOwnership();
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Mathf.Clamp(stack, 1, m_itemData.m_shared.m_maxStackSize);
        Save();
    }

    /// <summary>Writes the item's state to its saved data.</summary>
    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid())
            return;
        ZDO zdo = m_nview.GetZDO();
        // Only stack, quality and the picked-up flag are written, and Load reads back only these
        // three. The game also stores durability, variant, crafter, world level and custom data.
        zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
        zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
        zdo.Set(ZDOVars.s_pickedUp, m_itemData.m_pickedUp);
    }

    /// <summary>Reads the item's state back from its saved data.</summary>
    public void Load()
    {
        if (m_nview == null || !m_nview.IsValid())
            return;
        ZDO zdo = m_nview.GetZDO();
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
        m_itemData.m_pickedUp = zdo.GetBool(ZDOVars.s_pickedUp, m_itemData.m_pickedUp);
    }

    public string GetHoverText() => GetHoverName();

    public string GetHoverName() => m_itemData.m_shared.m_name;

    public bool Interact(Humanoid user, bool hold, bool alt) => !hold && user.Pickup(gameObject);

    public bool UseItem(Humanoid user, ItemData item) => false;

    /// <summary>Drops an item into the world as a new object made from its prefab.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        GameObject made = Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = made.GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_dropPrefab = item.m_dropPrefab;
        if (amount > 0)
            drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        drop.Save();
        return drop;
    }
}
