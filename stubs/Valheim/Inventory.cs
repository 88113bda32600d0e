// Stand-in for the game: a grid of item slots that really holds, stacks, moves and counts items.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds items in a plain list inside a width-by-height grid, and a slot counts as taken when some
/// item's m_gridPos names it. AddItem fills free stacks of the same name, quality and world level
/// first. It then takes the first empty slot, searching from the top row for the types TopFirst
/// lists and from the bottom row for all others. The move and stack methods are built on AddItem
/// and RemoveItem. Changes are reported through Changed, which only invokes m_onChanged. Save and
/// Load write and read the items field by field in one fixed order.
/// </summary>
public class Inventory
{
    public Action m_onChanged;
    private readonly string m_name;
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public string GetName() => m_name;

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    /// <summary>The live list of held items.</summary>
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int NrOfItems() => m_inventory.Count;

    public int GetEmptySlots() => m_width * m_height - m_inventory.Count;

    public bool HaveEmptySlot() => m_inventory.Count < m_width * m_height;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(item => item.m_gridPos.x == x && item.m_gridPos.y == y);

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    public bool ContainsItemByName(string name) => m_inventory.Any(item => item.m_shared.m_name == name);

    public float GetTotalWeight() => m_inventory.Sum(item => item.GetWeight());

    /// <summary>The first free slot, searched from the top row down or from the bottom row up.</summary>
    private Vector2i FindEmptySlot(bool topFirst)
    {
        for (int i = 0; i < m_height; i++)
        {
            int y = topFirst ? i : m_height - 1 - i;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null)
                    return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    private bool TopFirst(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
        return type == ItemDrop.ItemData.ItemType.Helmet || type == ItemDrop.ItemData.ItemType.Chest || type == ItemDrop.ItemData.ItemType.Legs
            || type == ItemDrop.ItemData.ItemType.Shoulder || type == ItemDrop.ItemData.ItemType.Utility || type == ItemDrop.ItemData.ItemType.OneHandedWeapon
            || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon || type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft || type == ItemDrop.ItemData.ItemType.Bow
            || type == ItemDrop.ItemData.ItemType.Shield || type == ItemDrop.ItemData.ItemType.Tool || type == ItemDrop.ItemData.ItemType.Torch;
    }

    private ItemDrop.ItemData FindFreeStackItem(string name, int quality, int worldLevel)
        => m_inventory.FirstOrDefault(item => item.m_shared.m_name == name && item.m_quality == quality && item.m_worldLevel == worldLevel && item.m_stack < item.m_shared.m_maxStackSize);

    private int FindFreeStackSpace(string name, int worldLevel)
        => m_inventory.Where(item => item.m_shared.m_name == name && item.m_worldLevel == worldLevel).Sum(item => item.m_shared.m_maxStackSize - item.m_stack);

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack <= 0)
            stack = item.m_stack;
        int room = FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel) + (m_width * m_height - m_inventory.Count) * item.m_shared.m_maxStackSize;
        return room >= stack;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1) => CanAddItem(prefab.GetComponent<ItemDrop>().m_itemData, stack);

    /// <summary>Adds the item, stacking onto free stacks first, then into empty slots. Part of it may go in when not all fits.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        bool added = true;
        if (item.m_shared.m_maxStackSize > 1)
        {
            while (item.m_stack > 0)
            {
                ItemDrop.ItemData free = FindFreeStackItem(item.m_shared.m_name, item.m_quality, item.m_worldLevel);
                if (free == null)
                    break;
                int moved = Mathf.Min(item.m_stack, free.m_shared.m_maxStackSize - free.m_stack);
                free.m_stack += moved;
                item.m_stack -= moved;
            }
            if (item.m_stack > 0)
            {
                Vector2i slot = FindEmptySlot(TopFirst(item));
                if (slot.x >= 0)
                {
                    item.m_gridPos = slot;
                    m_inventory.Add(item);
                }
                else
                    added = false;
            }
        }
        else
        {
            Vector2i slot = FindEmptySlot(TopFirst(item));
            if (slot.x >= 0)
            {
                item.m_gridPos = slot;
                m_inventory.Add(item);
            }
            else
                added = false;
        }
        Changed();
        return added;
    }

    public bool AddItem(ItemDrop.ItemData item, Vector2i pos) => AddItem(item, item.m_stack, pos.x, pos.y, false);

    /// <summary>Puts an amount of the item at one slot: into the empty slot, or onto the stack of the same kind there.</summary>
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool silent)
    {
        amount = Mathf.Min(amount, item.m_stack);
        if (x < 0 || y < 0 || x >= m_width || y >= m_height)
            return false;
        ItemDrop.ItemData there = GetItemAt(x, y);
        bool added;
        if (there != null)
        {
            if (there.m_shared.m_name != item.m_shared.m_name || there.m_quality != item.m_quality || there.m_worldLevel != item.m_worldLevel)
                return false;
            int moved = Mathf.Min(there.m_shared.m_maxStackSize - there.m_stack, amount);
            there.m_stack += moved;
            added = moved == amount;
        }
        else
        {
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
            added = true;
        }
        if (!silent)
            Changed();
        return added;
    }

    /// <summary>Makes a new item from its prefab and adds it.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        if (prefab == null)
            return null;
        ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Mathf.Min(stack, item.m_shared.m_maxStackSize);
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_pickedUp = pickedUp;
        item.m_worldLevel = Game.m_worldLevel;
        return AddItem(item) ? item : null;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item))
            return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item))
            return false;
        amount = Mathf.Min(item.m_stack, amount);
        item.m_stack -= amount;
        if (item.m_stack <= 0)
            m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item))
            return false;
        if (item.m_stack > 1)
            item.m_stack--;
        else
            m_inventory.Remove(item);
        Changed();
        return true;
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(item => Matches(item, name, itemQuality, worldLevelBased)).ToList())
        {
            if (amount <= 0)
                break;
            int taken = Mathf.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack <= 0)
                m_inventory.Remove(item);
        }
        Changed();
    }

    private static bool Matches(ItemDrop.ItemData item, string name, int quality, bool worldLevelBased)
        => item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality) && (!worldLevelBased || item.m_worldLevel >= Game.m_worldLevel);

    public bool HaveItem(string name, bool matchWorldLevel = true) => m_inventory.Any(item => Matches(item, name, -1, matchWorldLevel));

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
        => m_inventory.Where(item => Matches(item, name, quality, matchWorldLevel)).Sum(item => item.m_stack);

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
        => m_inventory.FirstOrDefault(item => (isPrefabName ? item.m_dropPrefab != null && item.m_dropPrefab.name == name : item.m_shared.m_name == name) && (quality < 0 || item.m_quality == quality));

    /// <summary>Whether a requirement would be paid with an item marked as cheated.</summary>
    public bool ItemCheated(Piece.Requirement[] requirements, int qualityLevel, bool worldLevelBased)
        => requirements.Any(requirement => requirement.m_resItem != null
            && m_inventory.Any(item => item.m_cheated && Matches(item, requirement.m_resItem.m_itemData.m_shared.m_name, -1, worldLevelBased)));

    /// <summary>Moves an amount of an item from another inventory to a slot here; onto its own slot, nothing changes.</summary>
    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (GetItemAt(x, y) == item)
            return false;
        if (!fromInventory.ContainsItem(item) || !AddItem(item, amount, x, y, true))
            return false;
        fromInventory.RemoveItem(item, amount);
        Changed();
        return true;
    }

    /// <summary>Moves an item from another inventory here; what does not fit stays behind.</summary>
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (!fromInventory.ContainsItem(item) || !CanAddItem(item, 1))
            return;
        if (CanAddItem(item))
        {
            fromInventory.m_inventory.Remove(item);
            AddItem(item);
        }
        else
        {
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = FindFreeStackSpace(item.m_shared.m_name, item.m_worldLevel);
            item.m_stack -= part.m_stack;
            AddItem(part);
        }
        fromInventory.Changed();
    }

    /// <summary>Moves everything from another inventory here, each to the same slot when it is free.</summary>
    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in fromInventory.GetAllItems().ToList())
        {
            if (AddItem(item, item.m_stack, item.m_gridPos.x, item.m_gridPos.y, true))
                fromInventory.m_inventory.Remove(item);
            else
            {
                fromInventory.m_inventory.Remove(item);
                if (!AddItem(item))
                    fromInventory.m_inventory.Add(item);
            }
        }
        Changed();
        fromInventory.Changed();
    }

    /// <summary>Moves onto this inventory's stacks the other's items of kinds already held here; returns how many moved.</summary>
    public int StackAll(Inventory fromInventory, bool message = false)
    {
        int moved = 0;
        foreach (ItemDrop.ItemData item in fromInventory.GetAllItems().ToList())
        {
            if (!ContainsItemByName(item.m_shared.m_name) || item.m_equipped)
                continue;
            int before = item.m_stack;
            ItemDrop.ItemData copy = item.Clone();
            if (AddItem(copy) || copy.m_stack != before)
            {
                int left = copy.m_stack;
                bool whole = m_inventory.Contains(copy) || left == 0;
                moved += whole ? before : before - left;
                if (whole)
                    fromInventory.m_inventory.Remove(item);
                else
                    item.m_stack = left;
            }
        }
        fromInventory.Changed();
        if (message && moved > 0 && Player.m_localPlayer != null)
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_stackall " + moved);
        return moved;
    }

    /// <summary>Writes every item with the prefab it comes from.</summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            pkg.Write(item.m_dropPrefab != null ? item.m_dropPrefab.name : "");
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_worldLevel);
            pkg.Write(item.m_gridPos.x);
            pkg.Write(item.m_gridPos.y);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_pickedUp);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName);
            pkg.Write(item.m_customData.Count);
            foreach (KeyValuePair<string, string> entry in item.m_customData)
            {
                pkg.Write(entry.Key);
                pkg.Write(entry.Value);
            }
        }
    }

    /// <summary>Replaces the items with those written by Save; items of unknown prefabs are left out.</summary>
    public void Load(ZPackage pkg)
    {
        m_inventory.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(pkg.ReadString());
            ItemDrop.ItemData item = prefab != null ? prefab.GetComponent<ItemDrop>().m_itemData.Clone() : new ItemDrop.ItemData();
            item.m_dropPrefab = prefab;
            item.m_stack = pkg.ReadInt();
            item.m_durability = pkg.ReadSingle();
            item.m_quality = pkg.ReadInt();
            item.m_variant = pkg.ReadInt();
            item.m_worldLevel = pkg.ReadInt();
            item.m_gridPos = new Vector2i(pkg.ReadInt(), pkg.ReadInt());
            item.m_equipped = pkg.ReadBool();
            item.m_pickedUp = pkg.ReadBool();
            item.m_crafterID = pkg.ReadLong();
            item.m_crafterName = pkg.ReadString();
            item.m_customData = new Dictionary<string, string>();
            int entries = pkg.ReadInt();
            for (int j = 0; j < entries; j++)
                item.m_customData[pkg.ReadString()] = pkg.ReadString();
            if (prefab != null)
                m_inventory.Add(item);
        }
        Changed();
    }

    /// <summary>Tells the owner the contents changed.</summary>
    private void Changed(bool weightChanged = true, bool itemsChanged = true)
    {
        m_onChanged?.Invoke();
    }
}
