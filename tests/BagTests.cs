// Jobs 10 and 16 to 19: what the plug-in does with the player's bag.
using System.Linq;
using LorsaVel.TIMS;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test works on the player's bag and checks its cells, the chests and the last message
    /// shown on the HUD.
    /// </summary>
    public class BagTests : Started
    {
        [Fact]
        public void QuickSortPutsLooseItemsIntoTheChestsThatHoldThem()
        {
            // Each chest is seeded with one item so it counts as holding that kind: Wood goes to
            // chest 0 and Stone to chest 1.
            Give(World.Chests[0].GetInventory(), "Wood", 1);
            Give(World.Chests[1].GetInventory(), "Stone", 1);
            Bag.AddItem(Item("Wood", 10), new Vector2i(0, 1));
            Bag.AddItem(Item("Stone", 5), new Vector2i(1, 1));
            Bag.AddItem(Item("CopperOre", 3), new Vector2i(2, 1));
            // A stack in the first row is left alone: only the 5 Stone from row 1 reach chest 1 (1
            // + 5 = 6), and the 4 at (3,0) stay in the bag.
            Bag.AddItem(Item("Stone", 4), new Vector2i(3, 0));
            Input.Press(KeyCode.Period);
            Frames.Run(30);

            Assert.Equal(11, Count(World.Chests[0].GetInventory(), "Wood"));
            Assert.Equal(6, Count(World.Chests[1].GetInventory(), "Stone"));
            // CopperOre stays in the bag because no chest holds any; the message counts 10 Wood +
            // 5 Stone = 15 items in 2 chests.
            Assert.Equal(new[] { "$item_copperore", "$item_stone" }, Bag.GetAllItems().Select(item => item.m_shared.m_name).OrderBy(name => name));
            Assert.Equal("Sorted 15 items into 2 chests", MessageHud.instance.m_lastMessage);
        }

        [Fact]
        public void WhatTheBestChestHasNoRoomForGoesToTheNextAndTheRestToVoid()
        {
            Inventory near = World.Chests[0].GetInventory();
            FillUp(near, "Wood");
            // One Wood stack is swapped for 40 Stone, so the otherwise full chest 0 holds Stone
            // with room for only part of the bag's 30.
            near.RemoveItem(near.GetItemAt(0, 0));
            near.AddItem(Item("Stone", 40), new Vector2i(0, 0));
            Supplies.SetUsed(Save(World.Chests[0]), Use.Void, true);
            Give(World.Chests[1].GetInventory(), "Stone", 1);
            Bag.AddItem(Item("Stone", 30), new Vector2i(0, 1));
            Bag.AddItem(Item("Wood", 7), new Vector2i(1, 1));
            Input.Press(KeyCode.Period);
            Frames.Run(30);

            // Chest 0 fills from 40 to 50 with 10 of the 30 Stone, and the other 20 go to chest 1
            // (1 + 20 = 21).
            Assert.Equal(50, Count(near, "Stone"));
            Assert.Equal(21, Count(World.Chests[1].GetInventory(), "Stone"));
            Assert.Equal(0, Bag.NrOfItems());
            // No chest has room for the 7 Wood, so with chest 0 set to void they are deleted and
            // reported on a second line.
            Assert.Equal("Sorted 30 items into 2 chests\nDeleted 7 item_wood", MessageHud.instance.m_lastMessage);
        }

        [Fact]
        public void AFillSlotIsToppedUpFromTheBagThenFromAChestAndTinted()
        {
            Bag.AddItem(Item("Wood", 10), new Vector2i(0, 3));
            // Cell (0,3) is marked as a fill slot while it holds Wood, so Wood is the kind it is
            // topped up with.
            BagSlots.SetMark(World.Player, new Vector2i(0, 3), SlotMark.Fill);
            Bag.AddItem(Item("Wood", 30), new Vector2i(0, 1));
            ZDO save = Save(World.Chests[1]);
            Supplies.SetUsed(save, Use.Refill, true);
            // Chest 1 is set to refill and the player is chosen as its target, making it the
            // second source for the fill slot.
            Stations.Choose(save, Use.Refill, "Player", true);
            Give(World.Chests[1].GetInventory(), "Wood", 20);
            Frames.Run(60);

            // The fill slot reaches 50: its own 10, all 30 from (0,1) in the bag, and 10 of the
            // chest's 20, which leaves 10 in chest 1.
            Assert.Equal(50, Bag.GetItemAt(0, 3).m_stack);
            Assert.Null(Bag.GetItemAt(0, 1));
            Assert.Equal(10, Count(World.Chests[1].GetInventory(), "Wood"));

            InventoryGui.instance.Show(null);
            Frames.Step();
            // With 8 cells per row, child 3 * 8 is cell (0,3) and child 2 * 8 is cell (0,2); only
            // the marked one shows its tint.
            Transform slot = InventoryGui.instance.m_playerGrid.m_gridRoot.GetChild(3 * 8);
            Assert.True(slot.Find("TIMS mark").GetComponent<UnityEngine.UI.Image>().enabled);
            Assert.False(slot.parent.GetChild(2 * 8).Find("TIMS mark").GetComponent<UnityEngine.UI.Image>().enabled);
        }

        [Fact]
        public void AnEmptyFillSlotTakesOnlyTheItemItWaitsFor()
        {
            Bag.AddItem(Item("Wood", 10), new Vector2i(0, 3));
            BagSlots.SetMark(World.Player, new Vector2i(0, 3), SlotMark.Fill);
            // Emptying the marked cell leaves the mark in place, waiting for Wood.
            Bag.RemoveItem(Bag.GetItemAt(0, 3));
            // Stone has to go somewhere else in the bag, because the empty fill slot takes only
            // the kind it waits for.
            Give(Bag, "Stone", 5);
            Assert.Null(Bag.GetItemAt(0, 3));

            Give(Bag, "Wood", 5);
            Assert.Equal("$item_wood", Bag.GetItemAt(0, 3).m_shared.m_name);
        }

        [Fact]
        public void TheBagsLooseItemsAreMergedAndOrderedASecondAfterAChange()
        {
            Bag.AddItem(Item("Copper", 2), new Vector2i(3, 0));
            Bag.AddItem(Item("Stone", 5), new Vector2i(4, 2));
            Bag.AddItem(Item("Wood", 30), new Vector2i(2, 1));
            // Bag sorting is set to quantity, largest first; the Wood added afterwards is a change
            // to the bag that the sort reacts to.
            BagSort.Set(World.Player, SortBy.Quantity, false);
            Bag.AddItem(Item("Wood", 15), new Vector2i(3, 3));
            Frames.Run(12);

            // The two Wood stacks merge into one of 45, leaving 3 items in all.
            Assert.Equal(3, Bag.NrOfItems());
            // Copper in the first row keeps its cell, while below it the 45 Wood comes first at
            // (0,1) and the 5 Stone follows at (1,1).
            Assert.Equal("$item_copper", Bag.GetItemAt(3, 0).m_shared.m_name);
            Assert.Equal(45, Bag.GetItemAt(0, 1).m_stack);
            Assert.Equal("$item_stone", Bag.GetItemAt(1, 1).m_shared.m_name);
        }

        [Fact]
        public void MarkedItemsAreLeftOrDeletedWhenWalkedOver()
        {
            LeaveBehind("Wood", false);
            LeaveBehind("Stone", true);
            // The drops lie close to the player, so any of them can be picked up as the frames
            // run.
            ItemDrop wood = Drop("Wood", 3, new Vector3(0.5f, 0f, 0.5f));
            ItemDrop rock = Drop("Stone", 4, new Vector3(-0.5f, 0f, 0.5f));
            Drop("Copper", 2, new Vector3(0.5f, 0f, -0.5f));
            Frames.Run(10);

            // Wood marked to be left stays on the ground and Stone marked for deletion is
            // destroyed; neither enters the bag, while the unmarked Copper is picked up.
            Assert.False(wood == null);
            Assert.True(rock == null);
            Assert.Equal(0, Count(Bag, "Wood") + Count(Bag, "Stone"));
            Assert.Equal(2, Count(Bag, "Copper"));
        }

        [Fact]
        public void AKeptPileMergedIntoANewDropKeepsItFromDeletion()
        {
            LeaveBehind("Stone", true);
            Container chest = World.Chests[0];
            Give(chest.GetInventory(), "Stone", 5);
            World.Player.transform.position = chest.transform.position;
            // DropAllItems is not public, so it is called by reflection; with the player at the
            // chest, the chest's 5 Stone fall near them.
            HarmonyLib.AccessTools.Method(typeof(Container), "DropAllItems").Invoke(chest, null);
            Frames.Run(2);
            ItemDrop fresh = Drop("Stone", 3, chest.transform.position + new Vector3(0.5f, 1f, 0f));
            Frames.Run(10);

            Assert.False(fresh == null);
            // The fresh 3 Stone absorb the 5 from the chest and make 8, and this is the only
            // ItemDrop left, so the merged pile survived although Stone is marked for deletion.
            Assert.Equal(8, fresh.m_itemData.m_stack);
            Assert.Single(Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None));
        }

        private void LeaveBehind(string item, bool delete)
        {
            // Loads the player's list of items to leave behind, adds the item, saves the list
            // back, and then sets whether that item is deleted rather than left.
            ChestFilter leave = LeftBehind.Load(World.Player);
            Node line = ItemTree.Current.Find(item);
            leave.Set(line, true);
            LeftBehind.Save(World.Player, leave);
            LeftBehind.SetDeleted(World.Player, line, delete);
        }

        [Fact]
        public void TheTrashCanDeletesWhatIsMoveClickedIntoItOnEmpty()
        {
            Bag.AddItem(Item("Wood", 10), new Vector2i(0, 1));
            Transform trash = OpenTrash();
            // Clicking the Wood while the trash is open moves it out of the bag.
            Click(0, 1);
            Assert.Equal(0, Count(Bag, "Wood"));

            // The trash has its own copy of the game's stack-all button, found by that button's
            // name; pressing it deletes what the trash holds and closes the trash.
            Buttons(trash).Single(button => button.name == InventoryGui.instance.m_stackAllButton.name).onClick.Invoke();
            Assert.Equal("Deleted 10 item_wood", MessageHud.instance.m_lastMessage);
            Assert.False(trash.gameObject.activeSelf);
            InventoryGui.instance.Hide();
            // The Wood is still missing after the inventory closes, so it was deleted and not kept
            // to be given back.
            Assert.Equal(0, Count(Bag, "Wood"));
        }

        [Fact]
        public void TheTrashCanGivesItsItemsBackWhenTheInventoryCloses()
        {
            Bag.AddItem(Item("Wood", 10), new Vector2i(0, 1));
            Bag.AddItem(Item("Stone", 5), new Vector2i(1, 1));
            OpenTrash();
            Click(0, 1);
            Click(1, 1);
            // Copper now fills (1,1), where the Stone sat before it went into the trash.
            Bag.AddItem(Item("Copper", 1), new Vector2i(1, 1));
            InventoryGui.instance.Hide();

            // Closing the inventory gives the Wood back to its old cell (0,1); the Stone returns
            // to some other cell, since Copper now holds (1,1).
            Assert.Equal(10, Bag.GetItemAt(0, 1).m_stack);
            Assert.Equal(5, Count(Bag, "Stone"));
            Assert.Equal("$item_copper", Bag.GetItemAt(1, 1).m_shared.m_name);
        }

        [Fact]
        public void TheBagGearOpensTheInventoryPageWhereSlotsSortAndDeletionsAreSaved()
        {
            Player player = World.Player;
            LeaveBehind("Stone", false);
            BagGear().onClick.Invoke();
            ChestScreen screen = Screen();
            // Pressing the box on the Weapons row adds the whole category to the bag's
            // leave-behind list, so a Club inside it is taken.
            Press(screen.GetComponentsInChildren<Row>().Single(row => row.Data?.Node.Name == "Weapons").GetComponentInChildren<RowBox>());
            Assert.True(LeftBehind.Load(player).Takes(ItemTree.Current.Find("Club"), ItemTree.Current.Categories));
            // The first button with no label in the Accepts area opens the inventory settings
            // page.
            Buttons(screen.transform.Find("Root/Accepts")).First(button => Label(button) == "").onClick.Invoke();
            Transform page = screen.transform.Find("Root/Inventory settings");

            // With 8 slot buttons per row, button 9 is cell (1,1): the first click marks it Keep
            // and the second click marks it Fill.
            Buttons(page.Find("Slots"))[9].onClick.Invoke();
            Assert.Equal(SlotMark.Keep, BagSlots.MarkOf(player, new Vector2i(1, 1)));
            Buttons(page.Find("Slots"))[9].onClick.Invoke();
            Assert.Equal(SlotMark.Fill, BagSlots.MarkOf(player, new Vector2i(1, 1)));
            // Button 1 is cell (1,0) in the first row, which still shows no mark after a click.
            Buttons(page.Find("Slots"))[1].onClick.Invoke();
            Assert.Equal(SlotMark.None, BagSlots.MarkOf(player, new Vector2i(1, 0)));

            Buttons(page).First(button => Label(button) == "Nothing").onClick.Invoke();
            Buttons(page).Single(button => button.name == "Weight").onClick.Invoke();
            bool up = BagSort.IsUp(player);
            // The single button whose label ends in " high" or " low" flips the sort direction, so
            // the test compares it against the value read before.
            Buttons(page).Single(button => Label(button).EndsWith(" high") || Label(button).EndsWith(" low")).onClick.Invoke();
            Assert.Equal(SortBy.Weight, BagSort.Get(player));
            Assert.Equal(!up, BagSort.IsUp(player));

            // The page shows one item cell, the Stone left behind earlier; pressing it adds Stone
            // to the deletions, and the page's text lists it.
            Press(page.GetComponentsInChildren<IconCell>().Single());
            Assert.Contains(ItemTree.Current.Find("Stone").Key, LeftBehind.Deleted(player));
            Assert.Equal("Deletes on pickup: item_stone", page.GetComponentsInChildren<TMPro.TMP_Text>().Single(text => text.text.StartsWith("Deletes")).text);
        }

        [Fact]
        public void ACtrlDragMovesTheBagGearAndIsNoClick()
        {
            UnityEngine.UI.Button gear = BagGear();
            Vector3 was = gear.transform.localPosition;
            // The pointer is pressed at the gear and released 30 right and 15 up, so the drag
            // moves it by that offset.
            var press = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, pressPosition = gear.transform.position, position = gear.transform.position + new Vector3(30f, 15f, 0f) };
            Input.Press(KeyCode.LeftControl);
            gear.GetComponent<UnityEngine.EventSystems.IPointerDownHandler>().OnPointerDown(press);
            gear.GetComponent<UnityEngine.EventSystems.IBeginDragHandler>().OnBeginDrag(press);
            gear.GetComponent<UnityEngine.EventSystems.IDragHandler>().OnDrag(press);
            gear.GetComponent<UnityEngine.EventSystems.IEndDragHandler>().OnEndDrag(press);
            // A click right after the drag must not open the settings screen; no active
            // ChestScreen is found afterwards.
            gear.onClick.Invoke();
            Input.Release(KeyCode.LeftControl);
            Frames.Step();

            Assert.DoesNotContain(Object.FindObjectsByType<ChestScreen>(FindObjectsSortMode.None), screen => screen.gameObject.activeSelf);
            // The offset is stored in the setting and added to the gear's starting position.
            Assert.Equal(new Vector2(30f, 15f), TimsPlugin.BagGearMoved.Value);
            Assert.Equal(was + new Vector3(30f, 15f, 0f), gear.transform.localPosition);
        }

        private Transform OpenTrash()
        {
            InventoryGui gui = InventoryGui.instance;
            gui.Show(null);
            // One frame runs before the trash button is looked up under the player's panel.
            Frames.Step();
            Buttons(gui.m_player).Single(button => button.name == "TIMS trash can").onClick.Invoke();
            // The trash panel is looked up as a sibling of the container panel.
            return gui.m_container.parent.Find("TIMS trash");
        }
    }
}
