/*
 * Keeps per-character slot marks in the player's custom data as one string and caches the parsed
 * map, which is parsed again only when that string changes. For each Fill slot it also remembers
 * the prefab name of the item last seen there, so the empty slot knows what it waits for. Harmony
 * patches on Inventory use the marks. Adding to the bag steers an item into an empty Fill slot
 * waiting for it, and moves other items away from Fill slots. Fit checks count empty Fill slots
 * that wait for something else as full. MoveAll and StackAll set static flags that the AddItem
 * patches read, and finalizers clear those flags, even when the call throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS;

/// <summary>
///     The marks of Inventory settings: which of the bag's slots are kept, and which stay empty waiting for their
///     item. They are per character and live among the player's custom data.
/// </summary>
internal static class BagSlots
{
    private const string SaveKey = "TIMS_slots";

    private class Slot
    {
        public SlotMark Mark;
        /// <summary>
        /// Prefab name of the item the slot waits for; it stays empty until Remember records one.
        /// </summary>
        public string Item = string.Empty;
    }

    /// <summary>
    /// Parsed cache of the saved string, which _saved holds. Read parses again whenever the custom
    /// data differs, for example for another character.
    /// </summary>
    private static Dictionary<Vector2i, Slot> _slots = new();
    private static string _saved = string.Empty;

    // The item being added to the bag, so an empty slot searched for it can be one waiting for it.
    private static ItemDrop.ItemData _adding;

    // The inventory whose stacks are being moved onto another one.
    private static Inventory _placingStacks;

    // Set while everything of a chest that is not a grave is taken into the bag.
    private static bool _takingAll;

    // Set while everything of a grave is taken into the bag.
    private static bool _isGrave;

    // Set while a reservation is counted, so the patches below do not count it again.
    private static bool _counting;

    public static bool IsBag(Inventory inventory)
    {
        // True only for the local player's own inventory.
        return Player.m_localPlayer != null && Player.m_localPlayer.GetInventory() == inventory;
    }

    /// <summary>Whether the slot can be marked: not in the top row and not held by another mod.</summary>
    public static bool CanMark(Player player, Vector2i at)
    {
        // The top row (y = 0) can never be marked.
        return at.y > 0 && !SlotMods.Holds(player, at);
    }

    public static SlotMark MarkOf(Player player, Vector2i at)
    {
        // A saved mark is ignored once its slot can no longer be marked, but it stays saved.
        return Read(player).TryGetValue(at, out Slot slot) && CanMark(player, at) ? slot.Mark : SlotMark.None;
    }

    public static void SetMark(Player player, Vector2i at, SlotMark mark)
    {
        Dictionary<Vector2i, Slot> slots = Read(player);
        // A new Slot replaces the old one, so changing a mark clears the remembered item until
        // Remember records what is in the slot now.
        slots.Remove(at);
        if (mark != SlotMark.None)
        {
            slots[at] = new Slot { Mark = mark };
        }

        // Written first, and then Remember writes again only if it recorded an item.
        Write(player);
        Remember(player);
    }

    /// <summary>The item a Fill slot is waiting for, or null if the slot is not marked Fill or its item is unknown.</summary>
    public static ItemDrop.ItemData ItemFor(Player player, Vector2i at)
    {
        if (MarkOf(player, at) != SlotMark.Fill)
        {
            return null;
        }

        // MarkOf has just called Read, so _slots is current and holds this slot.
        string key = _slots[at].Item;
        // Looks the prefab up by name. An empty name or a missing ObjectDB gives null.
        GameObject prefab = key.Length > 0 && ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(key) : null;
        return prefab != null && prefab.TryGetComponent(out ItemDrop drop) ? drop.m_itemData : null;
    }

    /// <summary>The Fill slots inside the bag, row by row from the top.</summary>
    public static List<Vector2i> Blue(Player player)
    {
        Inventory bag = player.GetInventory();
        // The bounds test drops saved slots that lie outside a bag that has shrunk. CanMark
        // already rules out the top row and anything above it.
        return Read(player).Where((KeyValuePair<Vector2i, Slot> slot) => slot.Value.Mark == SlotMark.Fill &&
                                                                         slot.Key.x >= 0 &&
                                                                         slot.Key.x < bag.GetWidth() &&
                                                                         slot.Key.y < bag.GetHeight() && CanMark(player, slot.Key))
            .Select((KeyValuePair<Vector2i, Slot> slot) => slot.Key).OrderBy((Vector2i at) => at.y)
            .ThenBy((Vector2i at) => at.x).ToList();
    }

    private static Dictionary<Vector2i, Slot> Read(Player player)
    {
        // A missing key reads as the empty string, which parses to no marks.
        string saved = player.m_customData.TryGetValue(SaveKey, out string value) ? value : string.Empty;
        if (saved != _saved)
        {
            _saved = saved;
            _slots = Parse(saved);
        }

        return _slots;
    }

    private static void Write(Player player)
    {
        // Each slot is saved as "x,y,mark number,item name", and the entries are joined by ';'.
        _saved = string.Join(";", _slots.Select((KeyValuePair<Vector2i, Slot> slot) => string.Join(",",
            slot.Key.x.ToString(CultureInfo.InvariantCulture), slot.Key.y.ToString(CultureInfo.InvariantCulture),
            ((int)slot.Value.Mark).ToString(CultureInfo.InvariantCulture), slot.Value.Item)).ToArray());
        player.m_customData[SaveKey] = _saved;
    }

    private static Dictionary<Vector2i, Slot> Parse(string saved)
    {
        Dictionary<Vector2i, Slot> slots = new();
        foreach (string entry in saved.Split(new[]
                 {
                     ';'
                 }, StringSplitOptions.RemoveEmptyEntries))
        {
            // At most four parts are taken, so an item name that contains commas survives whole.
            string[] bits = entry.Split(new[]
            {
                ','
            }, 4);
            // Malformed entries, and any mark other than Keep or Fill, are dropped silently.
            if (bits.Length == 4 && int.TryParse(bits[0], out int x) && int.TryParse(bits[1], out int y) &&
                int.TryParse(bits[2], out int mark) && (mark == (int)SlotMark.Keep || mark == (int)SlotMark.Fill))
            {
                slots[new Vector2i(x, y)] = new Slot { Mark = (SlotMark)mark, Item = bits[3] };
            }
        }

        return slots;
    }

    /// <summary>
    ///     Remembers what is in each Fill slot of the bag by its prefab name, so the slot still knows what it waits
    ///     for once it is emptied.
    /// </summary>
    private static void Remember(Player player)
    {
        bool changed = false;
        foreach (KeyValuePair<Vector2i, Slot> entry in Read(player))
        {
            // Only a Fill slot's contents are looked at.
            ItemDrop.ItemData item = entry.Value.Mark == SlotMark.Fill
                ? player.GetInventory().GetItemAt(entry.Key.x, entry.Key.y)
                : null;
            // A name is recorded only when an item with a drop prefab is present, so emptying a
            // slot keeps the name of what it waits for.
            if (item?.m_dropPrefab != null && item.m_dropPrefab.name != entry.Value.Item)
            {
                entry.Value.Item = item.m_dropPrefab.name;
                changed = true;
            }
        }

        if (changed)
        {
            Write(player);
        }
    }

    private static bool IsFor(Player player, Vector2i at, ItemDrop.ItemData item)
    {
        ItemDrop.ItemData expected = ItemFor(player, at);
        // Items are matched by their shared name, not by instance.
        return expected != null && expected.m_shared.m_name == item.m_shared.m_name;
    }

    /// <summary>The empty Fill slots of the bag that are not waiting for the given item.</summary>
    private static List<Vector2i> Reserved(Player player, ItemDrop.ItemData item)
    {
        Inventory bag = player.GetInventory();
        // A null item counts every empty Fill slot as reserved.
        return Blue(player).Where((Vector2i at) =>
            bag.GetItemAt(at.x, at.y) == null && (item == null || !IsFor(player, at, item))).ToList();
    }

    /// <summary>Remembers what each Fill slot holds whenever the bag changes.</summary>
    [HarmonyPatch(typeof(Inventory), "Changed")]
    private static class Inventory_Changed
    {
        private static void Postfix(Inventory __instance)
        {
            if (IsBag(__instance))
            {
                Remember(Player.m_localPlayer);
            }
        }
    }

    /// <summary>
    ///     While the bag's stacks are moved onto another inventory, what sits in a marked slot stays. Otherwise notes
    ///     the item being added to the bag, unless it comes from a grave.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), "AddItem", typeof(ItemDrop.ItemData))]
    private static class Inventory_AddItem
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // During StackAll from the bag, an item in a Keep or Fill slot refuses to go into the
            // other inventory: the original is skipped and false is returned.
            if (_placingStacks != null && __instance != _placingStacks && IsBag(_placingStacks) &&
                MarkOf(Player.m_localPlayer, item.m_gridPos) != SlotMark.None)
            {
                __result = false;
                return false;
            }

            // The FindEmptySlot postfix reads this during the same AddItem call. Grave items are
            // not noted, so they go where the game puts them.
            _adding = IsBag(__instance) && !_isGrave ? item : null;
            return true;
        }

        /// <summary>
        /// Runs even when AddItem throws, so the note never outlives the call.
        /// </summary>
        private static void Finalizer()
        {
            _adding = null;
        }
    }

    /// <summary>
    ///     An empty Fill slot waiting for the item being added wins; any other Fill slot the game picked is swapped for
    ///     a free slot that is neither marked Fill nor held by another mod.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), "FindEmptySlot")]
    [HarmonyPriority(Priority.Last)]
    private static class Inventory_FindEmptySlot
    {
        private static void Postfix(Inventory __instance, bool topFirst, ref Vector2i __result)
        {
            if (_adding == null || !IsBag(__instance))
            {
                return;
            }

            Player player = Player.m_localPlayer;
            List<Vector2i> blue = Blue(player);
            if (blue.Count == 0)
            {
                return;
            }

            // The first waiting slot in top-to-bottom, left-to-right order wins.
            foreach (Vector2i at in blue)
            {
                if (__instance.GetItemAt(at.x, at.y) == null && IsFor(player, at, _adding))
                {
                    __result = at;
                    return;
                }
            }

            // A slot the game picked that is not a Fill slot is kept as it is.
            if (!blue.Contains(__result))
            {
                return;
            }

            // If no free slot is found below, (-1, -1) is returned.
            __result = new Vector2i(-1, -1);
            int rows = __instance.GetHeight();
            for (int i = 0; i < rows; i++)
            {
                for (int x = 0; x < __instance.GetWidth(); x++)
                {
                    // Without topFirst, the rows are searched from the bottom up.
                    Vector2i at = new(x, topFirst ? i : rows - 1 - i);
                    if (__instance.GetItemAt(at.x, at.y) == null && !blue.Contains(at) && !SlotMods.Holds(player, at))
                    {
                        __result = at;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     The item only fits if it still fits with every empty Fill slot not waiting for it counted as taken by a full
    ///     stack.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), "CanAddItem", typeof(ItemDrop.ItemData), typeof(int))]
    [HarmonyPriority(Priority.Last)]
    private static class Inventory_CanAddItem
    {
        private static void Postfix(Inventory __instance, ItemDrop.ItemData item, int stack, ref bool __result)
        {
            if (!__result || _counting || !IsBag(__instance))
            {
                return;
            }

            // Reserved slots are empty Fill slots waiting for another item.
            int reserved = Reserved(Player.m_localPlayer, item).Count;
            if (reserved == 0)
            {
                return;
            }

            // The inner CanAddItem call runs this postfix again, and the flag makes that second
            // run return at once.
            _counting = true;
            try
            {
                // Asks the game whether the stack plus a full stack for each reserved slot fits. A
                // stack of 10 with a maximum of 50 and two reserved slots asks about 110. A stack
                // of 0 or less uses the item's own stack.
                __result = __instance.CanAddItem(item,
                    (stack <= 0 ? item.m_stack : stack) + reserved * item.m_shared.m_maxStackSize);
            }
            finally
            {
                _counting = false;
            }
        }
    }

    /// <summary>The bag only has an empty slot if there are more empty slots than empty Fill slots.</summary>
    [HarmonyPatch(typeof(Inventory), "HaveEmptySlot")]
    [HarmonyPriority(Priority.Last)]
    private static class Inventory_HaveEmptySlot
    {
        private static void Postfix(Inventory __instance, ref bool __result)
        {
            if (!__result || _counting || !IsBag(__instance))
            {
                return;
            }

            int reserved = Reserved(Player.m_localPlayer, null).Count;
            // With 3 empty slots and 2 reserved the answer stays true; with 2 of each it becomes
            // false.
            __result = reserved == 0 || __instance.GetEmptySlots() > reserved;
        }
    }

    /// <summary>Notes whether everything is taken into the bag from a grave or from another chest.</summary>
    [HarmonyPatch(typeof(Inventory), "MoveAll")]
    private static class Inventory_MoveAll
    {
        private static void Prefix(Inventory __instance, Inventory fromInventory)
        {
            if (IsBag(__instance))
            {
                Container container = ChestRules.ChestOf(fromInventory);
                // A chest counts as a grave when a TombStone is on it or on one of its parents.
                _isGrave = container != null && container.GetComponentInParent<TombStone>() != null;
                _takingAll = !_isGrave;
            }
        }

        private static void Finalizer()
        {
            _isGrave = false;
            _takingAll = false;
        }
    }

    [HarmonyPatch(typeof(Inventory), "AddItem", typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int),
        typeof(bool))]
    private static class Inventory_AddItem_At
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int x, int y, ref bool __result)
        {
            // Only while everything is taken from a chest that is not a grave is a placement at a
            // chosen slot refused, and only when that slot is reserved for another item.
            if (!_takingAll || !IsBag(__instance) || !Reserved(Player.m_localPlayer, item).Contains(new Vector2i(x, y)))
            {
                return true;
            }

            __result = false; // a Fill slot only takes what it is waiting for
            return false;
        }
    }

    /// <summary>Notes the inventory whose stacks are being moved while stacking.</summary>
    [HarmonyPatch(typeof(Inventory), "StackAll")]
    private static class Inventory_StackAll
    {
        private static void Prefix(Inventory fromInventory)
        {
            // Read by the AddItem patch above, and cleared by the finalizer even if StackAll
            // throws.
            _placingStacks = fromInventory;
        }

        private static void Finalizer()
        {
            _placingStacks = null;
        }
    }
}
