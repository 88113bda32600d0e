// Jobs 11 to 14 and 24: chest rules, the chest screens, labels and icons, names by other players.
using System.Linq;
using LorsaVel.TIMS;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChestTests : Started
    {
        [Fact]
        public void AFilteredChestRefusesWhatItDoesNotAcceptAndShowsItsRules()
        {
            Container chest = World.Chests[0];
            Give(chest.GetInventory(), "Stone", 1);
            Accept(chest, "Wood");
            ChestLabel.SetName(Save(chest), "Logs");
            Bag.AddItem(Item("Stone", 5), new Vector2i(0, 1));
            Bag.AddItem(Item("Wood", 10), new Vector2i(1, 1));
            InventoryGui.instance.Show(chest);
            Frames.Step();

            Click(0, 1);
            Assert.Equal("Logs does not accept item_stone", MessageHud.instance.m_lastMessage);
            Assert.Equal(5, Bag.GetItemAt(0, 1).m_stack);
            Assert.Equal(1, Count(chest.GetInventory(), "Stone"));
            Click(1, 1);
            Assert.Equal(10, Count(chest.GetInventory(), "Wood"));

            InventoryGui.instance.m_stackAllButton.onClick.Invoke();
            Assert.Equal(5, Count(Bag, "Stone"));
            Assert.Equal("Logs", chest.GetHoverName());
            Assert.StartsWith("Logs\nAccepts: ", chest.GetHoverText());
        }

        [Fact]
        public void AChestWithNoFilterTakesEverything()
        {
            Container chest = World.Chests[0];
            Give(chest.GetInventory(), "Stone", 1);
            Bag.AddItem(Item("Stone", 5), new Vector2i(0, 1));
            InventoryGui.instance.Show(chest);
            Frames.Step();
            InventoryGui.instance.m_stackAllButton.onClick.Invoke();

            Assert.Equal(6, Count(chest.GetInventory(), "Stone"));
            Assert.DoesNotContain("Accepts", chest.GetHoverText());
        }

        [Fact]
        public void AFiltersAnswerComesFromTheNearestChoiceAboveANode()
        {
            ItemTree tree = ItemTree.Current;
            ChestFilter filter = ChestFilter.Parse("");
            filter.Set(tree.Categories.Single(category => category.Key == ChestFilter.CategoryKey("Misc")), true);
            filter.Set(tree.Find("Stone"), false);

            Assert.True(filter.Takes(tree.Find("CopperOre"), tree.Categories));
            Assert.False(filter.Takes(tree.Find("Stone"), tree.Categories));
            Assert.False(filter.Takes(tree.Find("Wood"), tree.Categories));
            filter.Set(tree.Find("Stone"), true);
            Assert.Equal("+" + ChestFilter.CategoryKey("Misc"), filter.ToString());
        }

        private void Accept(Container chest, string item)
        {
            ChestFilter filter = ChestFilter.Load(Save(chest));
            filter.Set(ItemTree.Current.Find(item), true);
            filter.Save(Save(chest));
        }
    }
}
