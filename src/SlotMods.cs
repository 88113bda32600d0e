/*
 * Holds builds its list of checks on the first call, one for each known slot mod that is loaded,
 * and then reports whether any check claims the cell. Add wraps each check so that a mod that
 * cannot be asked falls back to treating rows from the fifth on as slots. Find binds a static
 * method from the mod's assembly to the delegate shape each check needs. Because the list is built
 * only once, a mod that is loaded after the first call is never checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;

namespace LorsaVel.TIMS;

// Which inventory cells other mods use as slots, asked of each such mod that is loaded, so that
// quick sort and the fill leave them alone.

internal static class SlotMods
{
  private const int UsualRows = 4;

  // One check for each slot mod that is loaded.
  private static List<Func<Player, Vector2i, bool>> _checks;

  public static bool Holds(Player player, Vector2i at)
  {
    if (_checks == null)
    {
      _checks = new List<Func<Player, Vector2i, bool>>();

      Add("shudnal.ExtraSlots", mod =>
      {
        var isSlot = Find<Func<Vector2i, bool>>(mod, "ExtraSlots.API", "IsGridPositionASlot");
        // This mod's check is by position only, so the player is not passed on.
        return (who, where) => isSlot(where);
      });

      Add("randyknapp.mods.equipmentandquickslots", mod =>
      {
        var isSlot = Find<CellCheck>(mod, "EquipmentAndQuickSlots.API", "IsSlotCell");
        return (who, where) =>
        {
          // The slot name the mod writes back is not used.
          string slot = null;
          return isSlot(where.x, where.y, ref slot);
        };
      });

      Add("Azumatt.AzuExtendedPlayerInventory", mod =>
      {
        var isSlot = Find<GridCheck>(mod, "AzuEPI.API", "TryGetSlotIndexAtGridPos");
        return (who, where) => isSlot(who.GetInventory(), where, out _);
      });

      // Both the mod's own slots and the cells it has locked count.
      Add("treextr.pathofvalheiman", mod =>
      {
        var isSlot = Find<Func<Player, Vector2i, bool>>(mod, "Valheiman.Api.Equipment", "IsCellPosition");
        var isLocked = Find<Func<Player, Vector2i, bool>>(mod, "Valheiman.Api.QuickStack", "IsLocked");
        return (who, where) => isSlot(who, where) || isLocked(who, where);
      });
    }

    return _checks.Any(check => check(player, at));
  }

  // Adds a check for a mod when it is loaded. While the mod cannot be asked, every row past the
  // usual ones counts as a slot.

  private static void Add(string guid, Func<BaseUnityPlugin, Func<Player, Vector2i, bool>> make)
  {
    // A mod that is not loaded, or has no instance, adds no check, so none of its cells count.
    if (!BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(guid, out var info) || !info.Instance)
      return;

    Func<Player, Vector2i, bool> check = null;

    try
    {
      // If make throws, for example because the type or method is not there, check stays null and
      // every call uses the fallback.
      check = make(info.Instance);
    }
    catch (Exception error)
    {
      Warn(info, error);
    }

    _checks.Add((player, at) =>
    {
      try
      {
        if (check != null)
          return check(player, at);
      }
      catch (Exception error)
      {
        // A mod that fails once is not asked again.
        check = null;
        Warn(info, error);
      }

      // Reached only when there is no check or it has thrown. Rows 0 to 3 are free, and every row
      // from 4 on counts as a slot.
      return at.y >= UsualRows;
    });
  }

  // Which mod could not be asked, and why, for the log.

  private static void Warn(PluginInfo info, Exception error)
  {
    TimsPlugin.Log.LogWarning($"Could not ask {info.Metadata.Name} {info.Metadata.Version} " +
      "where its slots are, so quick sort leaves every row it may have added alone: " + error.Message);
  }

  private static T Find<T>(BaseUnityPlugin mod, string type, string method) where T : Delegate
  {
    // Passing true makes a missing type throw, and Add catches that.
    var found = mod.GetType().Assembly.GetType(type, true);
    var target = AccessTools.DeclaredMethod(found, method) ??
      throw new MissingMethodException(type, method);

    // Binds a static method. A signature that does not match throws, and Add catches that too.
    return (T)Delegate.CreateDelegate(typeof(T), target);
  }

  // The shapes of the slot mods' own checks.

  internal delegate bool CellCheck(int x, int y, ref string slot);
  internal delegate bool GridCheck(Inventory inventory, Vector2i at, out int slot);
}
