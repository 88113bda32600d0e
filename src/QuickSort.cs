/*
 * Sorts the player's loose bag items into the chests of their base when the quick-sort key is
 * pressed. CheckKey starts Sort as a coroutine on the player, and the static _sorting field blocks
 * a second run until it ends. Each pass plans a chest for each loose item by the chest filter's
 * rank and then by distance, asks the planned chests, waits up to two seconds for answers, and
 * moves items into the chests that are ready. A chest that takes none of an item is recorded in
 * refused, so the next pass offers that item to the next-best chest. After the passes end,
 * overflow is handed to auto void and one message sums up the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    /// <summary>
    ///     Puts the items in the player's bag away in the chests of the base,
    ///     best matches first.
    ///
    ///     Items that do not fit anywhere do not stop the chests that do have
    ///     room; each overflowing item is offered to the next chest in turn
    ///     until every item lands somewhere or there is nowhere left to ask.
    ///     The asking takes time, so the work runs in a coroutine.
    /// </summary>
    static class QuickSort
    {
        /// <summary>
        /// Limits the number of passes. Since every pass may wait up to 2 seconds, waiting is
        /// bounded to about 60 seconds.
        /// </summary>
        const int MostPasses = 30;

        /// <summary>
        /// Reads the inventory screen's drag object, which is non-null while an item is being
        /// dragged.
        /// </summary>
        static readonly AccessTools.FieldRef<InventoryGui, GameObject> Dragged =
            AccessTools.FieldRefAccess<InventoryGui, GameObject>("m_dragGo");
        /// <summary>
        /// A delegate to the game's non-public TakeInput, used when the inventory screen is closed.
        /// </summary>
        static readonly Func<Player, bool> TakeInput = AccessTools.MethodDelegate<Func<Player, bool>>(AccessTools.Method(typeof(Player), "TakeInput"));

        /// <summary>
        /// The player whose sort is running, or null. Sort sets it and clears it in its finally
        /// block.
        /// </summary>
        static Player _sorting;

        public static bool IsSorting(Player player)
        {
            return _sorting == player;
        }

        public static void CheckKey()
        {
            Player player = Player.m_localPlayer;
            // Also returns while a sort is running, so a second press cannot start a second
            // coroutine.
            if (player == null || _sorting == player) return;
            if (!IsPressed(TimsPlugin.QuickSortKey.Value) || !CanSort(player)) return;
            player.StartCoroutine(Sort(player));
        }

        static bool IsPressed(KeyboardShortcut key)
        {
            // The main key must go down in this frame and every modifier must be held. With no
            // modifiers, All returns true, so Period alone triggers.
            return key.MainKey != KeyCode.None && BepInEx.UnityInput.Current.GetKeyDown(key.MainKey) && key.Modifiers.All(BepInEx.UnityInput.Current.GetKey);
        }


        static bool CanSort(Player player)
        {
            // With the inventory screen open, input is judged here: the player must be alive and
            // not teleporting, with no chat, console or text input up and nothing held.
            if (InventoryGui.IsVisible()) return !player.IsDead() && !player.IsTeleporting() && !Chat.instance.HasFocus() && !Console.IsVisible() && !TextInput.IsVisible() && !IsHolding();

            // With the screen closed, the game's own TakeInput decides.
            return TakeInput(player);
        }

        /// <summary>
        ///     Whether an item is being dragged or split in the inventory screen.
        /// </summary>
        public static bool IsHolding()
        {
            InventoryGui gui = InventoryGui.instance;
            int open = gui.m_splitDialog.IsActive ? 1 : 0;

            return Dragged(gui) != null || open == 1;
        }

        static IEnumerator Sort(Player player)
        {
            _sorting = player;
            try
            {
                // Each chest's filter is loaded once for the whole sort, and chests that
                // Wards.LetOut refuses from the player's position are left out.
                List<BaseChest> near = BaseChests.Find(player, Base.At(player.transform.position));
                List<Chest> chests = near.Where(chest => Wards.LetOut(player.transform.position, chest.Container))
                    .Select(chest => new Chest { In = chest, Filter = ChestFilter.Load(chest.Save) }).ToList();

                if (chests.Count == 0)
                {
                    player.Message(MessageHud.MessageType.Center, "No chest available");
                    yield break;
                }

                // Pairs of item and chest where the chest took none of the item. Choose skips
                // them, so each later pass offers the item to the next-best chest.
                HashSet<KeyValuePair<ItemDrop.ItemData, Chest>> refused = new HashSet<KeyValuePair<ItemDrop.ItemData, Chest>>();
                HashSet<Chest> used = new HashSet<Chest>();
                // Counts stack units moved, not stacks: moving one stack of 20 adds 20.
                int moved = 0;

                // Ends early once a pass plans nothing, which happens when every loose item is out
                // of chests that rank it and have room.
                for (int pass = 0; pass < MostPasses; pass++)
                {
                    // Planned again at the start of every pass, because what is
                    // left over after a pass is the set of items that did not
                    // fit and are offered to the next chest.
                    Dictionary<Chest, List<ItemDrop.ItemData>> plan = new Dictionary<Chest, List<ItemDrop.ItemData>>();
                    foreach (ItemDrop.ItemData item in Loose(player))
                    {
                        Chest to = Choose(chests, item, refused);
                        if (to == null) continue;

                        // Items are grouped by their chosen chest, so each chest is asked once for
                        // each pass.
                        if (!plan.TryGetValue(to, out List<ItemDrop.ItemData> items)) plan[to] = items = new List<ItemDrop.ItemData>();
                        items.Add(item);
                    }
                    if (plan.Count == 0) break;

                    // BaseChests.Ask is sent to every planned chest before the wait, which then
                    // lasts while any of them still reports IsWaiting.
                    foreach (Chest chest in plan.Keys) BaseChests.Ask(chest.Container);

                    // Waits at most two seconds for the chests to answer.
                    float until = Time.time + BaseChests.LongestWait;
                    while (Time.time < until && plan.Keys.Any(chest => BaseChests.IsWaiting(chest.Container))) yield return null;

                    // Stops if an item has been picked up meanwhile.
                    if (IsHolding()) break;

                    foreach (KeyValuePair<Chest, List<ItemDrop.ItemData>> move in plan)
                    {
                        Chest chest = move.Key;
                        // A chest that has not become ready is dropped for the rest of the sort,
                        // so no later pass plans for it again.
                        if (!BaseChests.IsReady(chest.Container)) { chests.Remove(chest); continue; }

                        // Reloaded after the wait, and each item is then checked again. The player
                        // may have moved or equipped it, and the chest's contents may have changed
                        // its rank.
                        BaseChests.Reload(chest.Container);
                        int movedHere = 0;
                        foreach (ItemDrop.ItemData item in move.Value)
                        {
                            int got = !IsLoose(player, item) || !Rank(chest, item).HasValue ? 0 : Move(player, chest, item);
                            // Recording the pair lets the next pass send this item to another
                            // chest.
                            if (got == 0) refused.Add(new KeyValuePair<ItemDrop.ItemData, Chest>(item, chest));
                            movedHere += got;
                        }

                        if (movedHere > 0)
                        {
                            moved += movedHere;
                            used.Add(chest);
                            // One effect for each chest that took something in this pass, drawn at
                            // the chest.
                            InventoryGui.instance.m_moveItemEffects.Create(chest.Container.transform.position, Quaternion.identity);
                        }
                    }
                }

                // What still fits nowhere is deleted where auto void allows it,
                // unless an item is being held right now.
                string deleted = IsHolding() ? null : DeleteOverflow(player);

                List<string> told = new List<string>();
                // For example, moved 12 and three chests give "Sorted 12 items into 3 chests".
                // used counts distinct chests across all passes.
                if (moved > 0) told.Add(string.Format("Sorted {0} {1} into {2} {3}", moved, moved == 1 ? "item" : "items", used.Count, used.Count == 1 ? "chest" : "chests"));
                if (deleted != null) told.Add(deleted);

                // Both lines appear together when items were moved and others deleted.
                player.Message(MessageHud.MessageType.Center, told.Count == 0 ? "Nothing to sort" : string.Join("\n", told.ToArray()));
            }
            finally { _sorting = null; }
        }


        /// <summary>
        ///     Deletes the loose items that auto void would delete.
        /// </summary>
        /// <returns>What was deleted, one line for the message, or nothing.</returns>
        static string DeleteOverflow(Player player)
        {
            // Totals by shared item name, so two stacks of the same kind merge into one count.
            Dictionary<string, int> kinds = new Dictionary<string, int>();
            foreach (ItemDrop.ItemData item in Loose(player))
            {
                // Read before RemoveItem, so the count is the whole stack that is deleted.
                int amount = item.m_stack;
                if (!AutoVoid.Deletes(player, player.transform.position, item, chest => Wards.LetOut(player.transform.position, chest.Container))) continue;
                // Only an item the inventory actually removed is counted.
                if (!player.GetInventory().RemoveItem(item)) continue;

                kinds.TryGetValue(item.m_shared.m_name, out int done);
                kinds[item.m_shared.m_name] = done + amount;
            }
            if (kinds.Count == 0) return null;

            // Names at most four kinds, in the dictionary's enumeration order. With six kinds the
            // line ends "and 2 more".
            string[] parts = kinds.Take(4).Select(kind => kind.Value + " " + kind.Key).ToArray();
            return "Deleted " + string.Join(", ", parts) + (kinds.Count > 4 ? " and " + (kinds.Count - 4) + " more" : string.Empty);
        }

        static List<ItemDrop.ItemData> Loose(Player player)
        {
            // ToList copies the matches, so DeleteOverflow can remove items while it walks the
            // copy.
            return player.GetInventory().GetAllItems().Where(item => IsLoose(player, item)).ToList();
        }

        /// <summary>
        ///     An item below the first row that is not equipped, is in the
        ///     bag, and whose slot is neither held nor marked.
        /// </summary>
        public static bool IsLoose(Player player, ItemDrop.ItemData item)
        {
            // y > 0 leaves out the first inventory row. The ContainsItem check drops items that
            // have left the bag since they were listed.
            return item.m_gridPos.y > 0
                && !item.m_equipped
                && !player.IsItemEquiped(item)
                && !player.IsEquipActionQueued(item)
                && player.GetInventory().ContainsItem(item)
                && !SlotMods.Holds(player, item.m_gridPos)
                && BagSlots.MarkOf(player, item.m_gridPos) == SlotMark.None;
        }

        static Chest Choose(List<Chest> chests, ItemDrop.ItemData item, HashSet<KeyValuePair<ItemDrop.ItemData, Chest>> refused)
        {
            // A chest qualifies only if it still exists, has not refused this item, and can take
            // at least one, so a partial fit still counts. A lower rank wins, and the nearer chest
            // breaks a tie. Null means no chest is left.
            return chests.Where(chest => chest.Container != null && !refused.Contains(new KeyValuePair<ItemDrop.ItemData, Chest>(item, chest)) && chest.Inventory.CanAddItem(item, 1))
                .Select(chest => new { Chest = chest, Rank = Rank(chest, item) })
                .Where(choice => choice.Rank.HasValue)
                .OrderBy(choice => choice.Rank).ThenBy(choice => choice.Chest.In.Distance)
                .Select(choice => choice.Chest)
                .FirstOrDefault();
        }

        static int? Rank(Chest chest, ItemDrop.ItemData item)
        {
            return Rank(chest.In, chest.Filter, item);
        }

        public static int? Rank(BaseChest chest, ChestFilter filter, ItemDrop.ItemData item)
        {
            // A null rank means the filter does not accept the item. node is null when the item
            // has no drop prefab or the tree does not know it.
            ItemTree tree = ItemTree.Current;
            Node node = item.m_dropPrefab != null ? tree.Find(item.m_dropPrefab.name) : null;
            // SortRank is also told whether the chest already holds an item of the same name,
            // which can change the rank.
            return filter.SortRank(node, tree.Categories, chest.Inventory.ContainsItemByName(item.m_shared.m_name));
        }

        /// <summary>
        ///     Returns how many were moved; an item that fits only partly
        ///     keeps the rest in the bag.
        /// </summary>
        static int Move(Player player, Chest chest, ItemDrop.ItemData item)
        {
            // If the item is still in the bag, only part of it fitted: a stack of 50 that keeps 20
            // returns 30. If it has left the bag, the whole stack moved.
            int before = item.m_stack;
            Inventory bag = player.GetInventory();
            chest.Inventory.MoveItemToThis(bag, item);
            return bag.ContainsItem(item) ? before - item.m_stack : before;
        }

        /// <summary>
        /// Pairs a base chest with its filter loaded once for the sort. Instances act as keys in
        /// plan, used and refused by reference.
        /// </summary>
        private class Chest
        {
            public BaseChest In;
            public ChestFilter Filter;

            public Container Container { get { return In.Container; } }
            public Inventory Inventory { get { return In.Inventory; } }
        }
    }
}
