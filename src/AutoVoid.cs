/*
 * Decides whether a chest marked for disposal near a base should delete an incoming item rather
 * than let another chest store it. Deletes walks the base's chests, skipping chests of other
 * players that are not brought to and chests whose filter gives the item no rank. Any accepting
 * chest that has room and is not in filled makes the answer false. Otherwise the answer is true
 * when an accepting chest that is brought to and uses the void setting either has room or is full
 * of the item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS
{
    // Chests marked as void delete the items they would otherwise receive.
    internal static class AutoVoid
    {
        // Only stackable items that are not quest items can be deleted.
        public static bool CanDelete(ItemDrop.ItemData item)
        {
            return TimsPlugin.AutoVoid.Value && IsDisposable(item);
        }

        public static bool IsDisposable(ItemDrop.ItemData item)
        {
            // A maximum stack of 1 excludes single items such as tools and weapons.
            return item.m_shared.m_maxStackSize > 1 && !item.m_shared.m_questItem;
        }

        public static bool IsOn(BaseChest chest)
        {
            return Supplies.IsUsed(chest.Container, chest.Save, Use.Void);
        }

        // Whether a void chest of the base would delete the item rather than another chest taking it.
        public static bool Deletes(Player player, Vector3 at, ItemDrop.ItemData item, System.Func<BaseChest, bool> brings, List<BaseChest> filled = null, bool delivering = false)
        {
            if (!CanDelete(item))
            {
                return false;
            }
            bool deletes = false;
            foreach (BaseChest chest in BaseChests.Find(player, Base.At(at), at, delivering))
            {
                // Another player's chest only counts when it is brought to.
                if (chest.Other != 0 && !brings(chest))
                {
                    continue;
                }
                if (QuickSort.Rank(chest, ChestFilter.Load(chest.Save), item) == null)
                {
                    continue;
                }
                // A chest with room takes the item, unless it is among the chests already filled.
                bool room = chest.Inventory.CanAddItem(item, 1);
                if (room)
                {
                    if (filled == null || !filled.Any(other => other.Container == chest.Container))
                    {
                        return false;
                    }
                }
                // A void chest counts even when it has room but is already in filled.
                deletes |= (room || IsFullOf(chest.Inventory, item)) && IsOn(chest) && brings(chest);
            }
            return deletes;
        }

        // Full, holding the item, and no stack of it at the same quality and world level has room left.
        private static bool IsFullOf(Inventory inventory, ItemDrop.ItemData item)
        {
            // Matches by name only; quality and world level are checked below, against the
            // incoming item. For example, a chest whose every cell is taken, with all of its wood
            // stacks at their maximum, is full of wood.
            List<ItemDrop.ItemData> same = inventory.GetAllItems().Where(other => other.m_shared.m_name == item.m_shared.m_name).ToList();
            return same.Count > 0 && inventory.NrOfItems() >= inventory.GetWidth() * inventory.GetHeight() &&
                   !same.Any(other => other.m_quality == item.m_quality && other.m_worldLevel == item.m_worldLevel &&
                                      other.m_stack < other.m_shared.m_maxStackSize);
        }
    }
}
