// Jobs 1 to 4 and 23: the start, and base chests serving crafting, building and stations.
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using LorsaVel.TIMS;
using UnityEngine;
using WardIsLove.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test checks whether the base chests lend their items to crafting, building or a
    /// smelter, under the settings and wards that decide which chests count.
    /// </summary>
    public class ChestSupplyTests : Started
    {
        /// <summary>
        /// From the numbers below, this first recipe costs 30 Wood.
        /// </summary>
        private Recipe Club => World.Database.m_recipes[0];

        [Fact]
        public void StartBindsAndSavesTheSettings()
        {
            string saved = File.ReadAllText(SettingsPath);
            foreach (string setting in new[] { "Craft From Chests", "Build From Chests", "Load From Chests", "Auto Pickup", "Auto Refill",
                "Auto Pull", "Auto Sort", "Auto Void", "Cart And Ship Range", "Auto Refill Slots", "Auto Sort Inventory",
                "Delete On Pickup", "Trash Can", "Quick Sort", "Inventory Gear Position" })
                Assert.Contains(setting + " =", saved);
        }

        [Fact]
        public void StartReadsTheSettingsSavedInTheFile()
        {
            // The file has edits from the user: a range above the highest allowed, a value that is
            // not a bool, a key combination and a JSON position.
            File.WriteAllText(SettingsPath, "[Chests]\n# a user's edits\nCraft From Chests = false\nCart And Ship Range = 80\nAuto Pickup = maybe\n" +
                "[Keys]\nQuick Sort = Comma + LeftControl\n[Display]\nInventory Gear Position = {\"x\":30,\"y\":-15.5}\n");
            Start();

            Assert.False(TimsPlugin.CraftFromChests.Value);
            // The range of 80 is brought down to 50 and written back to the file, while the
            // unreadable Auto Pickup leaves the value true.
            Assert.Equal(50, TimsPlugin.CartAndShipRange.Value);
            Assert.True(TimsPlugin.AutoPickup.Value);
            Assert.Equal(new KeyboardShortcut(KeyCode.Comma, KeyCode.LeftControl), TimsPlugin.QuickSortKey.Value);
            Assert.Equal(new Vector2(30f, -15.5f), TimsPlugin.BagGearMoved.Value);
            Assert.Contains("Cart And Ship Range = 50", File.ReadAllText(SettingsPath));
        }

        [Fact]
        public void CraftingTakesWhatTheBagLacksFromTheNearestChestFirst()
        {
            Give(Bag, "Wood", 10);
            Give(World.Chests[0].GetInventory(), "Wood", 15);
            Give(World.Chests[1].GetInventory(), "Wood", 15);
            // The bag's 10 Wood are not enough on their own, so the chests' Wood has to count
            // toward the recipe.
            Frames.Run(3);

            Assert.True(World.Player.HaveRequirements(Club, false, 1));
            World.Player.ConsumeResources(Club.m_resources, 1);

            // The bag's 10 go first, then all 15 from chest 0 and 5 from chest 1: 30 in all, which
            // leaves 10 in chest 1.
            Assert.Equal(0, Count(Bag, "Wood"));
            Assert.Equal(0, Count(World.Chests[0].GetInventory(), "Wood"));
            Assert.Equal(10, Count(World.Chests[1].GetInventory(), "Wood"));
        }

        [Fact]
        public void CraftingLeavesTheChestsAloneWhenTurnedOff()
        {
            Give(Bag, "Wood", 10);
            Give(World.Chests[0].GetInventory(), "Wood", 30);
            // The setting is shared by all tests, so the finally block turns it back on.
            TimsPlugin.CraftFromChests.Value = false;
            try
            {
                Frames.Run(3);
                Assert.False(World.Player.HaveRequirements(Club, false, 1));
            }
            finally
            {
                TimsPlugin.CraftFromChests.Value = true;
            }
        }
    
        [Fact]
        public void AChestBeyondTheWorkbenchesAreaIsNotUsed()
        {
            Give(Bag, "Wood", 10);
            // This chest stands 60 units away, and its 30 Wood are not counted.
            Give(World.Chest(new Vector3(60f, 0f, 0f)).GetInventory(), "Wood", 30);
            Frames.Run(3);
            Assert.False(World.Player.HaveRequirements(Club, false, 1));
        }

        [Fact]
        public void AChestInUseInAnotherSessionIsLeftOutOfCrafting()
        {
            Give(Bag, "Wood", 10);
            Give(World.Chests[0].GetInventory(), "Wood", 30);
            World.Chests[0].SetInUse(true);
            // Owner 2 is another session, so this chest is busy elsewhere and its Wood is not
            // counted.
            Save(World.Chests[0]).SetOwner(2L);
            Frames.Run(3);
            Assert.False(World.Player.HaveRequirements(Club, false, 1));
        }

        [Fact]
        public void PlacingTakesWhatTheBagLacksFromTheChests()
        {
            Give(Bag, "Stone", 4);
            Give(World.Chests[1].GetInventory(), "Stone", 20);
            Frames.Run(3);

            Assert.True(Place(Wall()));
            Assert.Equal(0, Count(Bag, "Stone"));
            // The wall needs 10 Stone: the bag's 4 plus 6 from the chest, leaving 20 - 6 = 14.
            Assert.Equal(14, InChests("Stone"));
        }

        [Fact]
        public void PlacingWithTooFewMaterialsAnywhereGetsTheGamesOwnMessage()
        {
            Give(Bag, "Stone", 4);
            Give(World.Chests[1].GetInventory(), "Stone", 3);
            Frames.Run(3);

            Assert.False(Place(Wall()));
            Assert.Equal(Localization.instance.Localize("$msg_missingrequirement"), MessageHud.instance.m_lastMessage);
            // With 4 + 3 = 7 of the 10 Stone, placing fails and nothing is used up.
            Assert.Equal(7, Count(Bag, "Stone") + InChests("Stone"));
        }

        private Piece Wall()
        {
            var wall = new GameObject("wood_wall");
            wall.transform.SetParent(World.Prefabs.transform, false);
            // The ZNetView is added before the Piece, so the wall has its saved data from the
            // start.
            wall.AddComponent<ZNetView>();
            Piece piece = wall.AddComponent<Piece>();
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = World.Database.GetItemPrefab("Stone").GetComponent<ItemDrop>(), m_amount = 10 } };
            return piece;
        }

        /// <summary>
        /// TryPlacePiece is not public, so it is called by reflection.
        /// </summary>
        private bool Place(Piece piece) => (bool)AccessTools.Method(typeof(Player), "TryPlacePiece").Invoke(World.Player, new object[] { piece });

        [Fact]
        public void TheAlternateUseLoadsTheSmelterFromTheBagAndTheChests()
        {
            Give(Bag, "CopperOre", 5);
            Give(World.Chests[0].GetInventory(), "CopperOre", 3);
            Give(World.Chests[1].GetInventory(), "Coal", 20);
            Frames.Run(3);

            Use(World.Smelter.m_addOreSwitch);
            Use(World.Smelter.m_addWoodSwitch);

            ZDO save = World.Smelter.GetComponent<ZNetView>().GetZDO();
            // All 8 ore, 5 from the bag and 3 from chest 0, are queued, and 10 Coal become fuel,
            // leaving 10 of the 20 in chest 1.
            Assert.Equal(8, save.GetInt(ZDOVars.s_queued));
            Assert.Equal(10f, save.GetFloat(ZDOVars.s_fuel));
            Assert.Equal(0, Count(Bag, "CopperOre") + InChests("CopperOre"));
            Assert.Equal(10, InChests("Coal"));
        }

        private void Use(Switch target)
        {
            // Interact is not public; its last argument true asks for the switch's alternate use,
            // and 60 frames follow so the load can happen.
            AccessTools.Method(typeof(Player), "Interact").Invoke(World.Player, new object[] { target.gameObject, false, true });
            Frames.Run(60);
        }

        [Fact]
        public void AWardOfAnotherPlayerKeepsItsChestsOutUntilItAdmitsThePlayer()
        {
            var post = new GameObject("guard_stone");
            post.transform.position = World.Chests[1].transform.position;
            post.AddComponent<ZNetView>();
            // The ward's creator is 2, another player, and its radius of 2 covers chest 1.
            post.AddComponent<Piece>().SetCreator(2L);
            PrivateArea ward = post.AddComponent<PrivateArea>();
            ward.m_radius = 2f;
            ward.SetEnabled(true);
            Give(Bag, "Wood", 10);
            Give(World.Chests[1].GetInventory(), "Wood", 30);
            Frames.Run(3);
            Assert.False(World.Player.HaveRequirements(Club, false, 1));

            // Once the player is permitted, chest 1 counts again, checked after 60 frames.
            ward.AddPermitted(Example.World.PlayerId, "Builder");
            Frames.Run(60);
            Assert.True(World.Player.HaveRequirements(Club, false, 1));
        }

        [Fact]
        public void AnotherModsWardKeepsItsChestsOutThoughACoveringOneAdmits()
        {
            System.Reflection.FieldInfo finders = AccessTools.Field(typeof(WardMods), "_finders");
            // The private static list of ward finders is replaced with one that looks only for
            // WardIsLove wards; the finally block clears it and the static ward list.
            finders.SetValue(null, new System.Collections.Generic.List<WardMods.Finder> { WardMods.WardIsLove(typeof(WardMonoscript).Assembly) });
            try
            {
                WardMonoscript admitting = Raise(), refusing = Raise();
                admitting.permissionsManager.Admits = true;
                Give(Bag, "Wood", 10);
                Give(World.Chests[1].GetInventory(), "Wood", 30);
                Frames.Run(3);
                // Both wards cover chest 1 and one still refuses, so the chest stays out even
                // though the other one admits.
                Assert.False(World.Player.HaveRequirements(Club, false, 1));

                refusing.permissionsManager.Admits = true;
                Frames.Run(60);
                // Once both wards admit the player, chest 1 counts again.
                Assert.True(World.Player.HaveRequirements(Club, false, 1));
            }
            finally
            {
                finders.SetValue(null, null);
                WardMonoscript.m_wardInstances.Clear();
            }
        }

        private WardMonoscript Raise()
        {
            var post = new GameObject("ward");
            // Each ward stands on chest 1 and belongs to player 2; it is added to the static ward
            // list, where wards are looked up.
            post.transform.position = World.Chests[1].transform.position;
            post.AddComponent<Piece>().SetCreator(2L);
            WardMonoscript ward = post.AddComponent<WardMonoscript>();
            WardMonoscript.m_wardInstances.Add(ward);
            return ward;
        }
    }
}
