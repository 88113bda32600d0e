/*
 * Decides whether a chest accepts an item and refuses moves that would put an unaccepted one in. A
 * Container.Awake postfix maps each inventory back to its container, because filters live on the
 * container's ZDO. A prefix on OnSelectedItem works out which item a click would send into the
 * open chest, then blocks the click with a centre message. StackAll is covered by patches sharing
 * static state: its prefix records the target inventory and its filter, AddItem refuses items only
 * for that inventory, and the finalizer clears both.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine.EventSystems;

namespace LorsaVel.TIMS
{
  //What each chest will accept
  internal static class ChestRules
  {
    //An inventory only knows its size, never the Container that owns it
    static readonly ConditionalWeakTable<Inventory, Container> Chests = new ConditionalWeakTable<Inventory, Container>();

    /// <summary>
    /// Uses m_rootObjectOverride when set, else the container's own ZNetView; null when the view is
    /// missing or invalid, which callers read as "no rules".
    /// </summary>
    public static ZDO Save(Container chest)
    {
      ZNetView view = chest.m_rootObjectOverride ? chest.m_rootObjectOverride : chest.GetComponent<ZNetView>();
      return view != null && view.IsValid() ? view.GetZDO() : null;
    }
    /// <summary>
    /// Null for any inventory that no Container.Awake registered.
    /// </summary>
    public static Container ChestOf(Inventory inventory) => Chests.TryGetValue(inventory, out Container chest) ? chest : null;

    /// <summary>
    /// A chest with no ZDO accepts everything.
    /// </summary>
    public static bool Accepts(Container chest, ItemDrop.ItemData item) { ZDO save = Save(chest); return save == null || Accepts(ChestFilter.Load(save), item); }

    //Loading the filter parses the whole note, so it is done once per move, never once per item
    //the move touches
    static bool Accepts(ChestFilter filter, ItemDrop.ItemData item)
    {
      // Items without a drop prefab have no name to look up, so they pass.
      if (filter.IsEmpty || item.m_dropPrefab == null) return true;
      ItemTree tree = ItemTree.Current;
      return filter.Takes(tree.Find(item.m_dropPrefab.name), tree.Categories);
    }

    //The item that a click would put into the chest, or null when nothing goes in: a move from
    //another grid, a dragged item dropped on the chest, or the clicked item swapped in for a whole
    //stack dragged out of the chest
    static ItemDrop.ItemData GoingIn(Inventory chest, Inventory clicked, ItemDrop.ItemData item, InventoryGrid.Modifier mod,
      ItemDrop.ItemData dragged, Inventory draggedFrom, int amount)
    {
      // With nothing dragged, only a Move-modified click on another grid sends the clicked item
      // in.
      if (dragged == null) return mod == InventoryGrid.Modifier.Move && clicked != chest ? item : null;
      // Dropping onto the chest grid brings the dragged item in unless it came from the chest
      // itself.
      if (clicked == chest) return draggedFrom == chest ? null : dragged;
      // A whole stack dragged out of the chest and dropped on an item that cannot merge with it
      // swaps that item in: a different item, another quality of a multi-quality item, or an
      // unstackable one. Dropping 5 of 5 wood on a stone sends the stone in; dropped on more wood,
      // nothing goes in.
      bool swaps = draggedFrom == chest && item != null && dragged.m_stack == amount
        && (item.m_shared.m_name != dragged.m_shared.m_name
          || (dragged.m_shared.m_maxQuality > 1 && item.m_quality != dragged.m_quality)
          || item.m_shared.m_maxStackSize == 1);
      return swaps ? item : null;
    }

    [HarmonyPatch(typeof(Container), "Awake")]
    static class Container_Awake
    {
      static void Postfix(Container __instance)
      {
        Inventory inventory = __instance.GetInventory();
        if (inventory == null) return;
        // Removed first because ConditionalWeakTable.Add throws when the key is already present.
        Chests.Remove(inventory);
        Chests.Add(inventory, __instance);
      }
    }

    //Refuses a click that would put into the chest an item it does not accept
    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    static class InventoryGui_OnSelectedItem
    {
      static bool Prefix(
        InventoryGui __instance,
        InventoryGrid grid, ItemDrop.ItemData item, InventoryGrid.Modifier mod,
        ItemDrop.ItemData ___m_dragItem, Inventory ___m_dragInventory, int ___m_dragAmount, UnityEngine.GameObject ___m_dragGo, Container ___m_currentContainer)
      {
        // Clicks are only checked while a container is open.
        if (___m_currentContainer == null) return true;

        //A click that the trash can takes is left to it
        if (TrashCan.Takes(__instance, item, mod)) return true;

        // The dragged item counts only while its drag object exists.
        ItemDrop.ItemData put = ChestRules.GoingIn(
          ___m_currentContainer.GetInventory(), grid.GetInventory(), item, mod,
          ___m_dragGo ? ___m_dragItem : null, ___m_dragInventory, ___m_dragAmount);
        // Returning true lets the game's handler run; false skips it, so the click does nothing.
        if (put == null || ChestRules.Accepts(___m_currentContainer, put)) return true;

        (Player.m_localPlayer as Character).Message(MessageHud.MessageType.Center, ChestLabel.NameOf(___m_currentContainer) + " does not accept " + put.m_shared.m_name);
        return false;
      }
    }

    //Stacking everything into a chest adds item by item, past the handler above
    [HarmonyPatch(typeof(Inventory), nameof(Inventory.StackAll))]
    static class Inventory_StackAll
    {
      /// <summary>
      /// Set only for one StackAll into a chest that has a ZDO, and null otherwise, so AddItem
      /// everywhere else is untouched.
      /// </summary>
      public static Inventory Into;
      public static ChestFilter Filter;

      static void Prefix(Inventory __instance)
      {
        Container chest = ChestRules.ChestOf(__instance);
        ZDO save = chest == null ? null : ChestRules.Save(chest);
        Into = save == null ? null : __instance;
        // The filter is loaded once for the whole StackAll.
        Filter = save == null ? null : ChestFilter.Load(save);
      }
      /// <summary>
      /// Runs whether StackAll returns or throws, so no later AddItem sees stale state.
      /// </summary>
      static void Finalizer() { Into = null; Filter = null; }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData))]
    static class Inventory_AddItem
    {
      static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
      {
        if (Inventory_StackAll.Into != __instance || ChestRules.Accepts(Inventory_StackAll.Filter, item)) return true;
        // Reports the add as failed and skips the original AddItem.
        __result = false; return false;
      }
    }
  }
}
