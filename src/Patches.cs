/*
 * Hooks the add-on into the game through Harmony postfixes, which run after the game's own
 * methods. When the inventory screen wakes, two gears are added to it, and they are refreshed each
 * time a container is drawn. The item tree is loaded when the local player spawns. While a chest
 * filter or a category name is being typed, the game sees chat focus, and the use button does not
 * count as held, so keystrokes go to the text and not to the game.
 */
using LorsaVel.TIMS;
using HarmonyLib;
using UnityEngine;

namespace LorsaVel.TIMS
{
    /// <summary>
    ///     Adds the gears to the inventory screen.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    static class InventoryGui_Awake
    {
        static void Postfix(InventoryGui __instance)
        {
            // Gear is created before BagGear, and Refresh below keeps the same order.
            Gear.Create(__instance);
            BagGear.Create(__instance);
        }
    }

    /// <summary>
    ///     Refreshes the gears whenever a container is drawn.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "UpdateContainer")]
    static class InventoryGui_UpdateContainer
    {
        static void Postfix(InventoryGui __instance)
        {
            Gear.Refresh(__instance);
            BagGear.Refresh(__instance);
        }
    }

    /// <summary>
    ///     Loads the item tree once the local player spawns.
    /// </summary>
    [HarmonyPatch(typeof(Player), "OnSpawned")]
    static class Player_OnSpawned
    {
        static void Postfix(Player __instance)
        {
            // OnSpawned also runs for other players, and their spawns are ignored here.
            if (__instance != Player.m_localPlayer) return;
            // Reading the property with a discard makes its getter run at spawn instead of on
            // first use.
            _ = ItemTree.Current;
        }
    }

    /// <summary>
    ///     While a chest's filter or a category is being typed, the game
    ///     treats the player as typing chat.
    /// </summary>
    [HarmonyPatch(typeof(Chat), "HasFocus")]
    static class Chat_HasFocus
    {
        static void Postfix(ref bool __result)
        {
            // An OR keeps the game's own chat focus: the result is only ever widened to true.
            __result |= ChestScreen.IsTyping || CategoryEditor.IsTyping;
        }
    }

    /// <summary>
    ///     The use button does not count as held while a chest's filter or a
    ///     category is being typed.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "UseButtonHeld")]
    static class InventoryGui_UseButtonHeld
    {
        static void Postfix(ref bool __result)
        {
            // An AND only ever turns the result to false, so a button that is not held stays not
            // held.
            __result &= !ChestScreen.IsTyping && !CategoryEditor.IsTyping;
        }
    }
}
