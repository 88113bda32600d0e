/*
 * Keeps the player's own bag sorted by a saved key and direction, which are stored together as one
 * number in custom data. A change of the bag, or a new choice, schedules a sort one second later,
 * so each new change pushes it back. Update, each time it is called, runs the due sort once
 * nothing is blocking it. Sort combines and orders only the loose items, and it moves them only if
 * every one of them fits in the free, unmarked slots below the top row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS;

/// <summary>
///     Sort bag: keeps the player's own inventory sorted by the chosen key and direction. It sorts the loose items
///     into the free, unmarked slots below the top row, a moment after the bag last changed.
/// </summary>
internal static class BagSort
{
    private const string SaveKey = "TIMS_bagSort";
    /// <summary>
    /// Seconds to wait after the last change before sorting.
    /// </summary>
    private const float Settle = 1f;

    /// <summary>
    /// Time at which a sort is due; 0 means none is pending.
    /// </summary>
    private static float _when;

    public static SortBy Get(Player player)
    {
        // The stored number is key * 2 + 1 for up, so 5 means key 2, sorted up.
        return (SortBy)(Saved(player) / 2);
    }

    public static bool IsUp(Player player)
    {
        return Saved(player) % 2 == 1;
    }

    public static void Set(Player player, SortBy by, bool up)
    {
        player.m_customData[SaveKey] = ((int)by * 2 + (up ? 1 : 0)).ToString(System.Globalization.CultureInfo.InvariantCulture);
        _when = Time.time + Settle;
    }

    private static int Saved(Player player)
    {
        // A missing or unparsable number, or one of 0 or less, reads as 0: key 0, sorted down.
        return player.m_customData.TryGetValue(SaveKey, out string value) && int.TryParse(value, out int stored) && stored > 0 ? stored : 0;
    }

    public static void Update()
    {
        if (_when <= 0f || Time.time < _when)
        {
            return;
        }

        Player player = Player.m_localPlayer;
        if (player == null || !TimsPlugin.AutoSortInventory.Value || Get(player) == SortBy.Nothing)
        {
            _when = 0f; // the feature was turned off, or there was nothing to sort by after all
            return;
        }

        // An open inventory, death, teleporting, a quick sort or a slot fill is waited out.
        if (!InventoryGui.IsVisible() && !player.IsDead() && !player.IsTeleporting() && !QuickSort.IsSorting(player) && !SlotFill.IsFilling(player))
        {
            Sort(player, Get(player), IsUp(player));
            // Cleared after Sort, which also undoes the schedule its own Changed call set through
            // the patch below.
            _when = 0f;
        }
    }

    /// <summary>Sorts the loose items into the free, unmarked slots below the top row, if they all fit there.</summary>
    private static void Sort(Player player, SortBy by, bool up)
    {
        Inventory inventory = player.GetInventory();
        List<ItemDrop.ItemData> all = inventory.GetAllItems();
        List<ItemDrop.ItemData> loose = all.Where((ItemDrop.ItemData item) => QuickSort.IsLoose(player, item)).ToList();

        // The slots below the top row that can be marked, are not marked, and hold nothing but a loose item.
        List<Vector2i> slots = new();
        for (int y = 1; y < inventory.GetHeight(); y++)
        {
            for (int x = 0; x < inventory.GetWidth(); x++)
            {
                Vector2i at = new(x, y);
                if (!BagSlots.CanMark(player, at) || BagSlots.MarkOf(player, at) != SlotMark.None)
                {
                    continue;
                }

                // A slot holding an item that is not loose is left out, while a slot holding a
                // loose item counts as free.
                if (!all.Any((ItemDrop.ItemData item) => item.m_gridPos.x == x && item.m_gridPos.y == y && !loose.Contains(item)))
                {
                    slots.Add(at);
                }
            }
        }

        // All or nothing: if any loose item would lack a slot, nothing moves.
        if (loose.Count > slots.Count)
        {
            return;
        }

        List<ItemDrop.ItemData> sorted = AutoSort.Order(AutoSort.Combine(loose, out bool changed), by, up);
        for (int i = 0; i < sorted.Count; i++)
        {
            // The i-th sorted item goes to the i-th slot, in row order from row 1 downward.
            if (sorted[i].m_gridPos.x != slots[i].x || sorted[i].m_gridPos.y != slots[i].y)
            {
                sorted[i].m_gridPos = slots[i];
                changed = true;
            }
        }

        if (changed)
        {
            // Stacks emptied by combining leave the inventory.
            all.RemoveAll((ItemDrop.ItemData item) => loose.Contains(item) && !sorted.Contains(item));
            AutoSort.Changed.Invoke(inventory, false, false);
        }
    }

    [HarmonyPatch(typeof(Inventory), "Changed")]
    private static class Inventory_Changed
    {
        private static void Postfix(Inventory __instance)
        {
            if (BagSlots.IsBag(__instance) && BagSort.Get(Player.m_localPlayer) != SortBy.Nothing)
            {
                // Every change of the bag pushes the sort back, so a burst of changes is sorted
                // one second after the last of them.
                _when = Time.time + Settle;
            }
        }
    }
}
