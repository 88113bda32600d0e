/*
 * Is the add-on's entry point: BepInEx loads the plugin, Jotunn checks that client and server both
 * run it at matching major and minor versions, and Unity calls Awake once and then Update every
 * frame. Awake binds every setting into static ConfigEntry fields before it applies the Harmony
 * patches, so the patches and the frame work can read any setting from their first run. Update
 * hands each frame to the add-on's subsystems in a fixed order, starting with the category file,
 * then the quick-sort key, building supplies, the chest automations, slot filling, the trash can,
 * bag sorting and name writers.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
    [BepInPlugin(Guid, "Total Inventory Management System", "1.1.0")]
    [BepInDependency("com.jotunn.jotunn")]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Minor)]
    public class TimsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Builds a new attributes object for each call, so no two entries share one. With
        /// IsAdminOnly set, Jotunn syncs the value from the server, and only an administrator may
        /// change it.
        /// </summary>
        static ConfigurationManagerAttributes AdminOnly() => new ConfigurationManagerAttributes { IsAdminOnly = true };

        /// <summary>
        /// Unity calls this every frame on the plugin's object. Each subsystem decides for itself
        /// whether to act in that frame.
        /// </summary>
        void Update()
        {
            CategoryFile.Update();
            // The key is checked after the category file is updated and before any chest
            // automation runs in the same frame.
            QuickSort.CheckKey();
            Supplies.PrepareToBuild();
            LorsaVel.TIMS.AutoPickup.Update();
            LorsaVel.TIMS.AutoRefill.Update();
            LorsaVel.TIMS.AutoPull.Update();
            LorsaVel.TIMS.AutoSort.Update();
            SlotFill.Update();
            LorsaVel.TIMS.TrashCan.Update();
            BagSort.Update();
            NameWriters.Update();
        }

        public const string Guid = "lorsavel.tims";

        /// <summary>
        /// Filled from BepInEx's Logger in Awake, so other classes can log under this plugin's
        /// name.
        /// </summary>
        internal static ManualLogSource Log;

        // Most settings may only be changed by an administrator.
        internal static ConfigEntry<bool> CraftFromChests,
            BuildFromChests,
            LoadFromChests,
            AutoPickup,
            AutoRefill,
            AutoPull,
            AutoSort,
            AutoVoid;
        /// <summary>
        /// Distance in meters, held by BepInEx to the range 0 to 50.
        /// </summary>
        internal static ConfigEntry<int> CartAndShipRange;

        /// <summary>
        /// An offset from the gear's usual spot, where zero means not moved.
        /// </summary>
        internal static ConfigEntry<Vector2> BagGearMoved;
        /// <summary>
        /// Despite their "Inventory" section, these four are bound as administrator-only too.
        /// </summary>
        internal static ConfigEntry<bool> AutoRefillSlots,
            AutoSortInventory,
            DeleteOnPickup,
            TrashCan;
        /// <summary>
        /// Has no AdminOnly attributes, so each player sets it locally, as with the gear position.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> QuickSortKey;

        private void Awake()
        {
            // Set first so anything called later in Awake can log.
            Log = Logger;
            CraftFromChests = Config.Bind("Chests", "Craft From Chests", true, new ConfigDescription(
                "Crafting and upgrading use materials from the chests of your base.", null, AdminOnly()));
            BuildFromChests = Config.Bind("Chests", "Build From Chests", true, new ConfigDescription(
                "Building uses materials from the chests of your base.", null, AdminOnly()));
            LoadFromChests = Config.Bind("Chests", "Load From Chests", true, new ConfigDescription(
                "Filling a station uses items from the chests of your base.", null, AdminOnly()));
            AutoPickup = Config.Bind("Chests", "Auto Pickup", true, new ConfigDescription(
                "Chests collect items lying on the ground in your base.", null, AdminOnly()));
            AutoRefill = Config.Bind("Chests", "Auto Refill", true, new ConfigDescription(
                "Chests set to Auto Refill keep their chosen stations full.", null, AdminOnly()));
            AutoPull = Config.Bind("Chests", "Auto Pull", true, new ConfigDescription(
                "Chests set to Auto Pull collect what is finished in their chosen stations.", null, AdminOnly()));
            AutoSort = Config.Bind("Chests", "Auto Sort", true, new ConfigDescription(
                "Chests keep their contents in the order chosen for them.", null, AdminOnly()));
            AutoVoid = Config.Bind("Chests", "Auto Void", true, new ConfigDescription(
                "Chests set to Auto Void delete items brought to them when no chest has room.", null, AdminOnly()));
            // The default of 15 lies inside the accepted range of 0 to 50.
            CartAndShipRange = Config.Bind("Chests", "Cart And Ship Range", 15, new ConfigDescription(
                "How many meters carts and ships reach in every direction.", new AcceptableValueRange<int>(0, 50), AdminOnly()));

            AutoRefillSlots = Config.Bind("Inventory", "Auto Refill Slots", true, new ConfigDescription(
                "Blue inventory slots refill from the rest of the inventory, and from chests set to refill players.", null, AdminOnly()));
            AutoSortInventory = Config.Bind("Inventory", "Auto Sort Inventory", true, new ConfigDescription(
                "Inventories keep their contents in the order chosen for them.", null, AdminOnly()));
            DeleteOnPickup = Config.Bind("Inventory", "Delete On Pickup", true, new ConfigDescription(
                "Items a player has chosen to delete are deleted when the player walks over them.", null, AdminOnly()));
            TrashCan = Config.Bind("Inventory", "Trash Can", true, new ConfigDescription(
                "Players can delete items with the trash can on their inventory.", null, AdminOnly()));
            // Default is the period key with no modifiers. Setting the main key to None turns
            // quick sort off, because IsPressed then returns false.
            QuickSortKey = Config.Bind("Keys", "Quick Sort", new KeyboardShortcut(KeyCode.Period),
                "Puts the items in your bag away in the chests of your base.");
            // Stores where the player has dragged the gear, as a distance from the default
            // position.
            BagGearMoved = Config.Bind("Display", "Inventory Gear Position", Vector2.zero,
                "How far the gear on your inventory is from its usual spot. Hold Ctrl and drag the gear to move it.");

            ModQuery.Enable();
            CategoryFile.Register();
            // Patching comes last, so every ConfigEntry is bound before any patched method can
            // read one.
            new Harmony(Guid).PatchAll();
        }
    }
}
