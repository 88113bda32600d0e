// Jobs 5 to 9: what the base chests do on their own as frames run.
using System.Linq;
using LorsaVel.TIMS;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test sets up chests, bag or drops and then runs frames, so the plug-in's periodic work
    /// can act before the test looks at inventories and saved values.
    /// </summary>
    public class AutomationTests : Started
    {
        [Fact]
        public void ItemsLyingInTheBaseGoIntoAChestButThrownOnesStay()
        {
            // Chest 1 already holds one Stone, which makes it the chest for the lying stack: the
            // later 8 is this 1 plus the 7 on the ground.
            Give(World.Chests[1].GetInventory(), "Stone", 1);
            ItemDrop lying = Drop("Stone", 7, new Vector3(2f, 0f, 1f));
            ItemDrop thrown = Drop("Wood", 5, new Vector3(-2f, 0f, 1f));
            // A stack the player dropped by hand is expected to stay where it fell, so no Wood may
            // reach any chest.
            thrown.OnPlayerDrop();
            Frames.Run(120);

            // Unity's overloaded equality makes a destroyed object equal null, so this checks that
            // the lying stack was picked up and removed.
            Assert.True(lying == null);
            Assert.Equal(8, Count(World.Chests[1].GetInventory(), "Stone"));
            Assert.False(thrown == null);
            Assert.Equal(0, InChests("Wood"));
        }

        [Fact]
        public void ARefillChestTopsUpItsChosenSmelter()
        {
            ZDO save = Save(World.Chests[1]);
            Supplies.SetUsed(save, Use.Refill, true);
            // Chest 1 is set to refill and the smelter is chosen as its target, so its ore and
            // coal can be fed into the smelter.
            Stations.Choose(save, Use.Refill, "smelter", true);
            Give(World.Chests[1].GetInventory(), "CopperOre", 30);
            Give(World.Chests[1].GetInventory(), "Coal", 4);
            Frames.Run(60);

            ZDO smelter = World.Smelter.GetComponent<ZNetView>().GetZDO();
            // Of the 30 ore, 10 end up queued in the smelter and the other 20 stay in the chests,
            // while all 4 coal leave the chests.
            Assert.Equal(10, smelter.GetInt(ZDOVars.s_queued));
            Assert.Equal(20, InChests("CopperOre"));
            Assert.Equal(0, InChests("Coal"));
        }

        [Fact]
        public void PullChestsTakeTheSmeltersBarsInTurn()
        {
            // Every base chest is set to pull from the smelter and starts with 1 Copper, so each
            // chest already holds the bars it will take.
            foreach (Container chest in World.Chests)
            {
                Supplies.SetUsed(Save(chest), Use.Pull, true);
                Stations.Choose(Save(chest), Use.Pull, "smelter", true);
                Give(chest.GetInventory(), "Copper", 1);
            }
            World.Smelter.m_spawnStack = true;
            ZDO smelter = World.Smelter.GetComponent<ZNetView>().GetZDO();
            // Two rounds of output, 3 bars and then 2, each given 60 frames to be collected before
            // the next one is set.
            foreach (int made in new[] { 3, 2 })
            {
                smelter.Set(ZDOVars.s_spawnOre, "CopperOre");
                smelter.Set(ZDOVars.s_spawnAmount, made);
                Frames.Run(60);
            }

            Assert.Equal(0, smelter.GetInt(ZDOVars.s_spawnAmount));
            // From the starting 1 each, chest 0 gains the first round's 3 and chest 1 the second
            // round's 2, which accounts for all 5 bars.
            Assert.Equal(4, Count(World.Chests[0].GetInventory(), "Copper"));
            Assert.Equal(3, Count(World.Chests[1].GetInventory(), "Copper"));
        }

        [Fact]
        public void ASortedChestIsMergedAndOrderedASecondAfterAChange()
        {
            Container chest = World.Chests[0];
            Inventory inventory = chest.GetInventory();
            inventory.AddItem(Item("Stone", 5), new Vector2i(4, 1));
            inventory.AddItem(Item("Wood", 30), new Vector2i(2, 1));
            inventory.AddItem(Item("Wood", 15), new Vector2i(3, 0));
            AutoSort.Set(chest, Save(chest), SortBy.Quantity, false);
            // While the chest is marked in use, its three stacks stay unmerged and in place even
            // after 20 frames.
            chest.SetInUse(true);
            Frames.Run(20);
            Assert.Equal(3, inventory.NrOfItems());

            chest.SetInUse(false);
            Frames.Run(2);
            // Once the chest is free, the 30 and 15 Wood merge into 45 and take the first cell
            // because, with the last argument false, larger quantities come first.
            Assert.Equal(new[] { "$item_wood:45@0,0", "$item_stone:5@1,0" },
                inventory.GetAllItems().Select(item => $"{item.m_shared.m_name}:{item.m_stack}@{item.m_gridPos.x},{item.m_gridPos.y}"));

            // Setting the last argument to true reverses the order, so the 5-stack of Stone moves
            // to the first cell.
            AutoSort.Set(chest, Save(chest), SortBy.Quantity, true);
            Frames.Run(12);
            Assert.Equal("$item_stone", inventory.GetItemAt(0, 0).m_shared.m_name);
        }

        [Fact]
        public void AVoidChestDeletesWhatNoChestHasRoomFor()
        {
            Supplies.SetUsed(Save(World.Chests[0]), Use.Void, true);
            // Chest 0 is full of Wood and chest 1 holds 1, so the first drop still fits in chest 1
            // and gives 1 + 5 = 6.
            FillUp(World.Chests[0].GetInventory(), "Wood");
            Give(World.Chests[1].GetInventory(), "Wood", 1);
            ItemDrop kept = Drop("Wood", 5, new Vector3(2f, 0f, 1f));
            Frames.Run(120);
            Assert.True(kept == null);
            Assert.Equal(6, Count(World.Chests[1].GetInventory(), "Wood"));

            // With chest 1 full too, no chest has room for Wood: the second drop disappears and
            // the stored total stays the same, so it was deleted.
            FillUp(World.Chests[1].GetInventory(), "Wood");
            int stored = InChests("Wood");
            ItemDrop voided = Drop("Wood", 5, new Vector3(2f, 0f, 1f));
            Frames.Run(120);
            Assert.True(voided == null);
            Assert.Equal(stored, InChests("Wood"));
        }
    }
}
