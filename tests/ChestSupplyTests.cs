// Jobs 1 to 4 and 23: the start, and base chests serving crafting, building and stations.
using System.IO;
using BepInEx;
using LorsaVel.TIMS;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChestSupplyTests : Started
    {
        private Recipe Club => World.Database.m_recipes[0];

        [Fact]
        public void StartBindsAndSavesTheSettings()
        {
            string saved = File.ReadAllText(Path.Combine(Paths.ConfigPath, TimsPlugin.Guid + ".cfg"));
            foreach (string setting in new[] { "Craft From Chests", "Build From Chests", "Load From Chests", "Auto Pickup", "Auto Refill",
                "Auto Pull", "Auto Sort", "Auto Void", "Cart And Ship Range", "Auto Refill Slots", "Auto Sort Inventory",
                "Delete On Pickup", "Trash Can", "Quick Sort", "Inventory Gear Position" })
                Assert.Contains(setting + " =", saved);
        }

        [Fact]
        public void CraftingTakesWhatTheBagLacksFromTheNearestChestFirst()
        {
            Give(Bag, "Wood", 10);
            Give(World.Chests[0].GetInventory(), "Wood", 15);
            Give(World.Chests[1].GetInventory(), "Wood", 15);
            Frames.Run(3);

            Assert.True(World.Player.HaveRequirements(Club, false, 1));
            World.Player.ConsumeResources(Club.m_resources, 1);

            Assert.Equal(0, Count(Bag, "Wood"));
            Assert.Equal(0, Count(World.Chests[0].GetInventory(), "Wood"));
            Assert.Equal(10, Count(World.Chests[1].GetInventory(), "Wood"));
        }

        [Fact]
        public void CraftingLeavesTheChestsAloneWhenTurnedOff()
        {
            Give(Bag, "Wood", 10);
            Give(World.Chests[0].GetInventory(), "Wood", 30);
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
    }
}
