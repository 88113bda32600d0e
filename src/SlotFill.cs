/*
 * On each call, Update looks at the bag slots no more than once every two seconds. It first fills
 * them straight from loose stacks in the inventory; if any slot still has room, it starts the Fill
 * coroutine on the player. Fill picks chests through Needed, asks all of them for their contents,
 * waits up to two seconds, then reloads each chest that is ready and moves items from it. While
 * the coroutine runs, _filling holds the player, which keeps Update from starting a second fill
 * and is what IsFilling reports. Room and Suits decide how much a slot takes and what it takes, in
 * both stages.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace LorsaVel.TIMS;

// Tops up the bag slots: first from loose stacks in the player's own inventory, then from the
// nearby chests that are set to refill the player.

internal static class SlotFill
{
  // How long between looks at the bags.
  private const float Interval = 2f;

  /// <summary>
  /// The time at which the next look is due.
  /// </summary>
  private static float _next;
  /// <summary>
  /// The player whose Fill coroutine is running, otherwise null.
  /// </summary>
  private static Player _filling;

  // Whether this fill is what is putting an item in, which stops it trying to fill itself.
  public static bool IsFilling(Player player) => _filling == player;

  public static void Update()
  {
    var player = Player.m_localPlayer;

    if (Time.time < _next || !player || _filling == player || !TimsPlugin.AutoRefillSlots.Value)
      return;

    // Set before CanFill is checked, so a look that is blocked also waits the whole interval.
    _next = Time.time + Interval;

    if (!CanFill(player))
      return;

    var blue = BagSlots.Blue(player);

    // Loose stacks in the inventory first; the chests only when there is still room.
    FillFrom(player, blue, player.GetInventory(), item => QuickSort.IsLoose(player, item));

    if (blue.Any(at => Room(player, at) > 0))
      player.StartCoroutine(Fill(player));
  }

  // Puts into every slot with room what suits it, as much as fits.

  private static void FillFrom(Player player, System.Collections.Generic.List<Vector2i> blue, Inventory from, Func<ItemDrop.ItemData, bool> mayTake)
  {
    // Room is worked out again for each item, so a slot fills over several stacks and then stops:
    // with room for 30, a stack of 20 moves 20 and the next moves 10. The items are copied to a
    // list, so moving them does not disturb the loop.
    foreach (var at in blue.Where(at => Room(player, at) > 0))
      foreach (var item in from.GetAllItems().Where(mayTake).ToList())
      {
        var move = Mathf.Min(Room(player, at), item.m_stack);

        if (move > 0 && Suits(player, at, item))
          player.GetInventory().MoveItemToThis(from, item, move, at.x, at.y);
      }
  }

  private static bool RefillsPlayers(BaseChest chest) =>
    Supplies.IsUsed(chest.Container, chest.Save, Use.Refill) &&
    Stations.Chosen(chest.Save, Use.Refill).Contains(Stations.Players);

  // Not while the inventory is open, the player is dead or teleporting, or a sort is running.
  private static bool CanFill(Player player) =>
    !InventoryGui.IsVisible() && !player.IsDead() && !player.IsTeleporting() && !QuickSort.IsSorting(player);

  // How much more a slot can take: what its stack lacks of a full one, or a full stack when it
  // is empty; nothing for items that do not stack.

  private static int Room(Player player, Vector2i at)
  {
    var grid = player.GetInventory().GetItemAt(at.x, at.y);
    var data = grid ?? BagSlots.ItemFor(player, at);
    var max = data?.m_shared.m_maxStackSize ?? 0;

    // A stack of 12 that holds up to 50 has room for 38. An empty slot meant for an item that
    // stacks to 100 has room for 100. An empty slot with no item meant for it has a maximum of 0,
    // so it has no room.
    return max <= 1 ? 0 : max - (grid?.m_stack ?? 0);
  }

  // Into a filled slot only the same item; into an empty one only an item of the name the slot
  // is for, of at least the world's level.

  private static bool Suits(Player player, Vector2i at, ItemDrop.ItemData item)
  {
    var grid = player.GetInventory().GetItemAt(at.x, at.y);

    if (grid != null)
      return AutoSort.IsSame(grid, item);

    var data = BagSlots.ItemFor(player, at);

    // An item from below the world's current level is not put into an empty slot.
    return data != null && data.m_shared.m_name == item.m_shared.m_name && item.m_worldLevel >= Game.m_worldLevel;
  }

  // Asks the nearby chests that refill the player for their contents, waits a moment for them,
  // then fills from those that are ready and not in use.

  private static IEnumerator Fill(Player player)
  {
    // Set before the first yield. The finally clears it on every exit, including the yield breaks.
    _filling = player;

    try
    {
      // Only the chests that hold something needed, nearest first.
      var chests = Needed(player, BaseChests.Find(player, Base.At(player.transform.position))
        .Where(chest => RefillsPlayers(chest) && !chest.Container.IsInUse() && !Supplies.IsBusy(chest))
        .OrderBy(chest => chest.Distance).ToList());

      if (chests.Count == 0)
        yield break;

      // Asked of all of them before waited on.
      chests.ForEach(chest => BaseChests.Ask(chest.Container));

      // Chests that do not answer within two seconds are skipped below, because they are not
      // ready.
      var until = Time.time + BaseChests.LongestWait;

      while (Time.time < until && chests.Any(chest => BaseChests.IsWaiting(chest.Container)))
        yield return null;

      // The inventory may have been opened, or the player may have died, during the wait.
      if (!CanFill(player))
        yield break;

      foreach (var chest in chests)
        if (BaseChests.IsReady(chest.Container) && !chest.Container.IsInUse())
        {
          BaseChests.Reload(chest.Container);
          FillFrom(player, BagSlots.Blue(player), chest.Inventory, item => true);
        }

      Supplies.Forget();
    }
    finally
    {
      _filling = null;
    }
  }

  // The chests with stacks that suit a slot there is room in, in the order given, which is
  // nearest first.

  private static System.Collections.Generic.List<BaseChest> Needed(Player player, System.Collections.Generic.List<BaseChest> chests)
  {
    var wanted = new System.Collections.Generic.HashSet<BaseChest>();

    foreach (var at in BagSlots.Blue(player))
    {
      var room = Room(player, at);

      foreach (var chest in chests)
      {
        // Room is used up chest by chest, so a further chest is added only while some room is
        // left. With room for 40, a first chest with 30 leaves 10 and a second with 20 is still
        // needed; a third is skipped once room is -10.
        var stack = room <= 0 ? 0 : chest.Inventory.GetAllItems()
          .Where(item => Suits(player, at, item)).Sum(item => item.m_stack);

        if (stack <= 0)
          continue;

        wanted.Add(chest);
        room -= stack;
      }
    }

    // Filtering the given list keeps the chests in its order.
    return chests.Where(wanted.Contains).ToList();
  }
}
