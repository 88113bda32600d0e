/*
 * Sorts a chest's inventory by a rule saved on its ZDO. Setting the rule or a change to the
 * container queues the chest with a deadline one second ahead. Update must be called regularly: it
 * sorts each queued chest once the deadline has passed and the chest is not in use, and drops the
 * chest when it is gone, owned elsewhere, the feature is off or the rule is Off. A sort merges
 * matching stacks, orders them by the chosen key with name, quality and stack size breaking ties,
 * and lays them out row by row from the top-left cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // Keeps a chest sorted by type, weight, quantity or value. The order is saved on the chest and
    // applied again a moment after its contents change.
    internal static class AutoSort
    {
        private const string ByKey = "TIMS_sort";
        private const string UpKey = "TIMS_sortUp";
        private const float Settle = 1f;

        /// <summary>
        /// Bound to the inventory's own Changed method; it is called after the items are rearranged
        /// so the change is reported.
        /// </summary>
        public static readonly Action<Inventory, bool, bool> Changed = AccessTools.MethodDelegate<Action<Inventory, bool, bool>>(
            AccessTools.Method(typeof(Inventory), "Changed"));

        /// <summary>
        /// Maps each queued chest to the earliest time it may be sorted. A new change resets the
        /// deadline, so a burst of changes leads to one sort.
        /// </summary>
        private static readonly Dictionary<Container, float> Waiting = new Dictionary<Container, float>();
        /// <summary>
        /// Cached numbering of the item tree's categories; it is rebuilt whenever ItemTree.Current
        /// is a different tree.
        /// </summary>
        private static ItemTree _tree;
        private static Dictionary<Node, int> _places;

        public static SortBy Get(ZDO save)
        {
            return (SortBy) save.GetInt(ByKey);
        }

        public static bool IsUp(ZDO save)
        {
            return save.GetBool(UpKey);
        }

        public static bool HasDirection(SortBy by)
        {
            // Only the numeric keys can be reversed; Type always follows the tree order.
            return by == SortBy.Weight || by == SortBy.Quantity || by == SortBy.Value;
        }

        public static void Set(Container chest, ZDO save, SortBy by, bool up)
        {
            save.Set(ByKey, (int) by);
            save.Set(UpKey, up);
            // Queued so the new rule is applied even if the contents never change.
            Waiting[chest] = Time.time + Settle;
        }

        public static void Update()
        {
            if (Waiting.Count == 0)
            {
                return;
            }
            // Iterates over a copy because entries are removed inside the loop.
            foreach (Container chest in Waiting.Keys.ToList())
            {
                ZDO save = chest != null ? ChestRules.Save(chest) : null;
                // A destroyed chest compares equal to null here and is dropped along with the
                // other cases.
                if (save == null || !chest.IsOwner() || !TimsPlugin.AutoSort.Value || Get(save) == SortBy.Nothing)
                {
                    Waiting.Remove(chest);
                }
                else if (!chest.IsInUse() && Time.time >= Waiting[chest])
                {
                    // A chest that is in use or still before its deadline stays queued for a later
                    // pass.
                    Sort(chest.GetInventory(), Get(save), IsUp(save));
                    Waiting.Remove(chest);
                }
            }
        }

        private static void Sort(Inventory inventory, SortBy by, bool up)
        {
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            int width = inventory.GetWidth();
            // No room to arrange — keep the last order.
            if (items.Count > width * inventory.GetHeight())
            {
                return;
            }
            // Combine runs after the room check and changes the stack counts of the original
            // items; stacks it empties are left out of its result.
            List<ItemDrop.ItemData> sorted = Order(Combine(items, out bool combined), by, up);
            bool moved = combined;
            for (int i = 0; i < sorted.Count; i++)
            {
                // Fills rows left to right; for example, with width 8, index 10 goes to cell (2,
                // 1).
                Vector2i cell = new Vector2i(i % width, i / width);
                if (sorted[i].m_gridPos.x != cell.x || sorted[i].m_gridPos.y != cell.y)
                {
                    sorted[i].m_gridPos = cell;
                    moved = true;
                }
            }
            if (moved)
            {
                // Refills the list GetAllItems returned so it holds only the merged stacks, in
                // grid order.
                items.Clear();
                items.AddRange(sorted);
                Changed(inventory, false, false);
            }
        }

        // Joins stacks of the same item, quality, world level, variant and custom data.
        public static List<ItemDrop.ItemData> Combine(List<ItemDrop.ItemData> items, out bool combined)
        {
            // Each item is poured into earlier kept stacks in order, up to their room, and any
            // remainder becomes a new stack. With a maximum of 50, stacks of 30, 30 and 30 become
            // 50 and 40. Items with a maximum stack of 1 never merge, because their room is 0.
            combined = false;
            List<ItemDrop.ItemData> merged = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData item in items)
            {
                foreach (ItemDrop.ItemData stack in merged)
                {
                    int add = Mathf.Min(item.m_stack, stack.m_shared.m_maxStackSize - stack.m_stack);
                    if (add > 0 && IsSame(item, stack))
                    {
                        stack.m_stack += add;
                        item.m_stack -= add;
                        combined = true;
                    }
                }
                if (item.m_stack > 0)
                {
                    merged.Add(item);
                }
            }
            return merged;
        }

        public static bool IsSame(ItemDrop.ItemData one, ItemDrop.ItemData other)
        {
            // Custom data must match as a whole: the same count, and every key present in the
            // other item with an equal value.
            return one.m_shared.m_name == other.m_shared.m_name && one.m_quality == other.m_quality &&
                   one.m_worldLevel == other.m_worldLevel && one.m_variant == other.m_variant &&
                   one.m_cheated == other.m_cheated && one.m_customData.Count == other.m_customData.Count &&
                   one.m_customData.All(data => other.m_customData.TryGetValue(data.Key, out string value) && value == data.Value);
        }

        public static List<ItemDrop.ItemData> Order(List<ItemDrop.ItemData> items, SortBy by, bool up)
        {
            // Totals per item name, so Quantity gives every stack of an item the same key and
            // keeps those stacks together.
            Dictionary<string, int> counts = items.GroupBy(item => item.m_shared.m_name).ToDictionary(same => same.Key, same => same.Sum(item => item.m_stack));
            float Key(ItemDrop.ItemData item)
            {
                switch (by)
                {
                    case SortBy.Type: return PlaceOf(item);
                    case SortBy.Weight: return item.m_shared.m_weight;
                    case SortBy.Quantity: return counts[item.m_shared.m_name];
                    case SortBy.Value: return item.m_shared.m_value;
                    default: return 0;
                }
            }

            // Descending order negates the key; weights 1 and 5 become -1 and -5, so 5 comes
            // first. Ties fall back to the localized name, then the raw name, then higher quality,
            // then larger stack.
            return items.OrderBy(item => HasDirection(by) && !up ? -Key(item) : Key(item))
                        .ThenBy(item => Localization.instance.Localize(item.m_shared.m_name), StringComparer.CurrentCultureIgnoreCase)
                        .ThenBy(item => item.m_shared.m_name, StringComparer.Ordinal)
                        .ThenByDescending(item => item.m_quality)
                        .ThenByDescending(item => item.m_stack)
                        .ToList();
        }

        // Items follow the order of the item tree's categories.
        private static int PlaceOf(ItemDrop.ItemData item)
        {
            ItemTree tree = ItemTree.Current;
            if (_tree != tree)
            {
                _tree = tree;
                _places = new Dictionary<Node, int>();
                tree.Categories.ForEach(Number);
            }
            Node node = item.m_dropPrefab != null ? tree.Find(item.m_dropPrefab.name) : null;
            // Items with no drop prefab, or with no numbered node in the tree, sort after
            // everything else.
            return node != null && _places.TryGetValue(node, out int place) ? place : int.MaxValue;
        }

        private static void Number(Node node)
        {
            // Numbers depth first, giving a category its number before its children: A with A1 and
            // A2, then B, gives 0, 1, 2, 3.
            _places[node] = _places.Count;
            node.Children.ForEach(Number);
        }

        [HarmonyPatch(typeof(Container), "OnContainerChanged")]
        private static class Container_OnContainerChanged
        {
            /// <summary>
            /// Runs after the game handles a change to the container; only the owner queues the
            /// sort, or pushes its deadline back.
            /// </summary>
            private static void Postfix(Container __instance)
            {
                ZDO save = __instance.IsOwner() ? ChestRules.Save(__instance) : null;
                if (save != null && Get(save) != SortBy.Nothing)
                {
                    Waiting[__instance] = Time.time + Settle;
                }
            }
        }
    }
}
