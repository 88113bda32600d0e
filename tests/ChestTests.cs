// Jobs 11 to 14 and 24: chest rules, the chest screens, labels and icons, names by other players.
using System.Collections.Generic;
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
            // Only Wood is accepted, yet the chest already holds one Stone from before the filter,
            // so the test can check that stack-all does not top up an item the chest owns but
            // refuses.
            Container chest = World.Chests[0];
            Give(chest.GetInventory(), "Stone", 1);
            Accept(chest, "Wood");
            // The label name replaces the chest's own name in the refusal message and the hover
            // text asserted below.
            ChestLabel.SetName(Save(chest), "Logs");
            Bag.AddItem(Item("Stone", 5), new Vector2i(0, 1));
            Bag.AddItem(Item("Wood", 10), new Vector2i(1, 1));
            // Frames.Step lets the opened inventory lay out its grids before any slot is clicked.
            InventoryGui.instance.Show(chest);
            Frames.Step();

            // Click holds control on bag slot (0, 1), the 5 Stone; the filter turns it away, so
            // the bag keeps all 5 and the chest still counts 1.
            Click(0, 1);
            Assert.Equal("Logs does not accept item_stone", MessageHud.instance.m_lastMessage);
            Assert.Equal(5, Bag.GetItemAt(0, 1).m_stack);
            Assert.Equal(1, Count(chest.GetInventory(), "Stone"));
            // The same move with the accepted Wood goes through, and all 10 reach the chest.
            Click(1, 1);
            Assert.Equal(10, Count(chest.GetInventory(), "Wood"));

            // Stack-all would normally top up the Stone the chest already holds, but the filter
            // wins, so the bag still counts 5.
            InventoryGui.instance.m_stackAllButton.onClick.Invoke();
            Assert.Equal(5, Count(Bag, "Stone"));
            Assert.Equal("Logs", chest.GetHoverName());
            // The hover text starts with the label name and then an "Accepts: " line listing the
            // rules.
            Assert.StartsWith("Logs\nAccepts: ", chest.GetHoverText());
        }

        [Fact]
        public void AWholeStackDraggedOutAndDroppedOnARefusedItemIsNotSwapped()
        {
            Container chest = World.Chests[0];
            Accept(chest, "Wood");
            chest.GetInventory().AddItem(Item("Wood", 5), new Vector2i(0, 0));
            Bag.AddItem(Item("Stone", 3), new Vector2i(0, 1));
            InventoryGui.instance.Show(chest);
            Frames.Step();

            // Container child 0 is chest slot (0, 0), the 5 Wood; child 8 of the 8-wide player
            // grid is bag slot (0, 1), the 3 Stone.
            UIInputHandler from = InventoryGui.instance.m_containerGrid.m_gridRoot.GetChild(0).GetComponentInChildren<UIInputHandler>(true);
            from.m_onLeftDown(from);
            UIInputHandler onto = InventoryGui.instance.m_playerGrid.m_gridRoot.GetChild(8).GetComponentInChildren<UIInputHandler>(true);
            // Dropping the carried Wood on the Stone would swap the two stacks, which would put
            // Stone into a Wood-only chest, so both stacks must stay where they were.
            onto.m_onLeftDown(onto);

            // With no label name set, the message falls back to the chest's m_name.
            Assert.Equal(chest.m_name + " does not accept item_stone", MessageHud.instance.m_lastMessage);
            Assert.Equal(5, chest.GetInventory().GetItemAt(0, 0).m_stack);
            Assert.Equal(3, Bag.GetItemAt(0, 1).m_stack);
        }

        [Fact]
        public void AChestWithNoFilterTakesEverything()
        {
            Container chest = World.Chests[0];
            Give(chest.GetInventory(), "Stone", 1);
            Bag.AddItem(Item("Stone", 5), new Vector2i(0, 1));
            InventoryGui.instance.Show(chest);
            Frames.Step();
            // With no filter, stack-all moves the bag's 5 Stone onto the chest's 1, giving the 6
            // checked below.
            InventoryGui.instance.m_stackAllButton.onClick.Invoke();

            Assert.Equal(6, Count(chest.GetInventory(), "Stone"));
            // An unfiltered chest adds no "Accepts" line to its hover text.
            Assert.DoesNotContain("Accepts", chest.GetHoverText());
        }

        [Fact]
        public void TheGearOpensTheAcceptsPageWhereRowsSearchAndClearsWriteTheFilter()
        {
            Container chest = World.Chests[0];
            ChestScreen screen = OpenAccepts(chest);
            Frames.Step();

            // Pressing the Minerals row's box ticks the whole category; its note then reads "2/2",
            // Coal is taken and Wood, outside the category, is not.
            Press(Rows(screen, 0).Single(row => row.Data.Node.Name == "Minerals").GetComponentInChildren<RowBox>());
            Assert.Equal("2/2", Rows(screen, 0).Single(row => row.Data.Node.Name == "Minerals").Data.Note);
            Assert.True(ChestFilter.Load(Save(chest)).Takes(ItemTree.Current.Find("Coal"), ItemTree.Current.Categories));
            Assert.False(ChestFilter.Load(Save(chest)).Takes(ItemTree.Current.Find("Wood"), ItemTree.Current.Categories));

            // The misspelt "coper" still finds copper ore and copper in the second list, through
            // the near-spelling matching that the search test checks directly.
            screen.GetComponentInChildren<TMPro.TMP_InputField>().text = "coper";
            Assert.Equal(new[] { "item_copperore", "item_copper" }, Rows(screen, 1).Select(row => row.Data.Node.Name));
            // Clear acts on the search results only: CopperOre is no longer ticked, while Coal,
            // which the search does not show, stays ticked.
            Buttons(screen.transform).Single(button => Label(button) == "Clear").onClick.Invoke();
            Assert.False(ChestFilter.Load(Save(chest)).IsTicked(ItemTree.Current.Find("CopperOre")));
            Assert.True(ChestFilter.Load(Save(chest)).IsTicked(ItemTree.Current.Find("Coal")));

            Buttons(screen.transform).Single(button => Label(button) == "Clear All").onClick.Invoke();
            Assert.True(ChestFilter.Load(Save(chest)).IsEmpty);
            // First is used because more than one page carries an Apply button; pressing it hides
            // the whole screen.
            Buttons(screen.transform).First(button => Label(button) == "Apply").onClick.Invoke();
            Assert.False(screen.gameObject.activeSelf);
        }

        [Fact]
        public void TheAcceptsPageClosesWithTheInventory()
        {
            ChestScreen screen = OpenAccepts(World.Chests[0]);
            // Hiding the inventory must take the accepts page down with it, one frame later.
            InventoryGui.instance.Hide();
            Frames.Step();

            Assert.False(screen.gameObject.activeSelf);
        }

        [Fact]
        public void TheSettingsPageSavesNameIconUsesStationsAndSortOnTheChest()
        {
            Container chest = World.Chests[0];
            // The ZDO is fetched once and read after every change, because the settings page
            // writes straight into the chest's saved data.
            ZDO save = Save(chest);
            Accept(chest, "Coal");
            Accept(chest, "Wood");
            // Coal and Wood are accepted first, so the icon row offers exactly these two cells,
            // and the first one yields Coal.
            ChestScreen screen = OpenSettings(chest);
            Transform page = screen.transform.Find("Root/Settings");

            TMPro.TMP_InputField name = page.Find("Name").GetComponentInChildren<TMPro.TMP_InputField>();
            // Returning '\0' from onValidateInput rejects the typed character, so '$' can never
            // enter a name.
            Assert.Equal('\0', name.onValidateInput(name.text, 0, '$'));
            // The surrounding spaces are trimmed on save but rich-text tags are kept, as the
            // stored "Fuel <b>box</b>" shows.
            name.text = " Fuel <b>box</b> ";
            Buttons(page).Single(button => button.name == "Show on chest").onClick.Invoke();
            Buttons(page).Single(button => Label(button) == "Left").onClick.Invoke();
            IconCell[] icons = page.Find("Icon").GetComponentsInChildren<IconCell>();
            Assert.Equal(2, icons.Length);
            Press(icons[0]);
            Buttons(page).Single(button => button.name == "Auto Refill").onClick.Invoke();
            // The smelter's cell is told apart by its second Image, whose sprite must equal the
            // smelter piece icon.
            Press(page.Find("Uses/Refill stations").GetComponentsInChildren<IconCell>()
                .Single(cell => cell.GetComponentsInChildren<UnityEngine.UI.Image>()[1].sprite == World.Smelter.GetComponent<Piece>().m_icon));
            Buttons(page).First(button => Label(button) == "Nothing").onClick.Invoke();
            Buttons(page).Single(button => button.name == "Quantity").onClick.Invoke();
            // Choosing "High to low" is stored as IsUp true, as asserted below.
            Buttons(page).Single(button => Label(button) == "High to low").onClick.Invoke();

            Assert.Equal("Fuel <b>box</b>", ChestLabel.GetName(save));
            Assert.True(ChestLabel.ShowsName(save));
            Assert.Equal(ChestSide.Left, ChestLabel.GetSide(save));
            Assert.Equal(ItemTree.Current.Find("Coal"), ChestLabel.GetIcon(save));
            Assert.True(Supplies.IsUsed(chest, save, Use.Refill));
            Assert.Contains("smelter", Stations.Chosen(save, Use.Refill));
            Assert.Equal(SortBy.Quantity, AutoSort.Get(save));
            Assert.True(AutoSort.IsUp(save));

            // Last picks the Apply button of the settings page, since the accepts page has one
            // too.
            Buttons(page.parent).Last(button => Label(button) == "Apply").onClick.Invoke();
            // Reopening rebuilds the page from the saved data, so the same input field and toggle
            // must show the stored values again.
            OpenSettings(chest);
            Assert.Equal("Fuel <b>box</b>", name.text);
            Assert.True(Buttons(page).Single(button => button.name == "Show on chest").GetComponentsInChildren<UnityEngine.UI.Image>().Last().enabled);
            // The sort direction button, found by its " high" ending, now reads "Low to high".
            Assert.Equal("Low to high", Label(Buttons(page).Single(button => Label(button).EndsWith(" high"))));
        }

        [Fact]
        public void AChestWithAnIconAndAShownNameGetsABoardAndASignOnTheChosenSide()
        {
            Container chest = World.Chests[0];
            ZDO save = Save(chest);
            Accept(chest, "Wood");
            ChestLabel.SetIcon(save, ItemTree.Current.Find("Wood"));
            ChestLabel.SetName(save, "Logs");
            ChestLabel.SetShowsName(save, true);
            ChestLabel.SetSide(save, ChestSide.Left);
            // Twelve frames give the label code time to notice the new data and build the board
            // and the sign.
            Frames.Run(12);

            Transform board = chest.transform.Find(ChestBoard.Name);
            Transform sign = chest.transform.Find("TIMS name");
            Assert.True(board.gameObject.activeSelf);
            Assert.NotNull(board.GetComponent<MeshRenderer>().sharedMaterial);
            // With ChestSide.Left the board sits at a larger world x than the chest in this scene.
            Assert.True(board.position.x > chest.transform.position.x);
            Assert.Equal("Logs", sign.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
            Assert.True(sign.gameObject.activeSelf);

            ChestLabel.SetShowsName(save, false);
            ChestLabel.SetIcon(save, null);
            // Clearing the icon and the shown flag must deactivate both objects again within six
            // frames.
            Frames.Run(6);
            Assert.False(board.gameObject.activeSelf);
            Assert.False(sign.gameObject.activeSelf);
        }

        [Fact]
        public void ANameByAWriterTheLocalPlayerMayNotHearIsHiddenAfterTheNextCheck()
        {
            Container chest = World.Chests[0];
            ZDO save = Save(chest);
            var platform = (Splatform.PlatformManager.Platform)Splatform.PlatformManager.DistributionPlatform;
            // The name is written while the local user is Steam_7, which records Steam_7 as its
            // writer; the local user then becomes Steam_1, who still sees it.
            platform.LocalUser = new Splatform.PlatformManager.User("Steam_7");
            ChestLabel.SetName(save, "Logs");
            ChestLabel.SetShowsName(save, true);
            platform.LocalUser = new Splatform.PlatformManager.User("Steam_1");
            Frames.Run(12);
            Transform sign = chest.transform.Find("TIMS name");
            Assert.Equal("Logs", chest.GetHoverName());
            Assert.True(sign.gameObject.activeSelf);

            // Once Steam_7 is blocked, the next check within 60 frames hides the name: the hover
            // falls back to m_name and the sign turns off.
            Splatform.RelationsManager.Blocked.Add("Steam_7");
            Frames.Run(60);
            // The block list and the local user are static platform state that would outlive this
            // test, so both are put back.
            Splatform.RelationsManager.Blocked.Remove("Steam_7");
            platform.LocalUser = null;

            Assert.Equal(chest.m_name, chest.GetHoverName());
            Assert.False(sign.gameObject.activeSelf);
        }

        [Fact]
        public void SearchRanksWholeWordsFirstAndTriesNearSpellingsOnlyWhenNothingFits()
        {
            var lines = new[] { ("Copperore", "Misc"), ("Copper", "Misc"), ("Bronze", "Metals"), ("Stone", "Copper Mine") }
                .Select(line => new KeyValuePair<string, string>(line.Item1, line.Item2)).ToList();

            // "copper" ranks the exact name Copper (1) before Copperore (0), then Stone (3), which
            // fits only through its category "Copper Mine".
            Assert.Equal(new[] { 1, 0, 3 }, ItemSearch.Find("copper", lines));
            // Nothing fits "bronse" directly, so near spellings are tried and Bronze (2) is found.
            Assert.Equal(new[] { 2 }, ItemSearch.Find("bronse", lines));
            // "brn" is too far from every line and returns nothing.
            Assert.Empty(ItemSearch.Find("brn", lines));
        }

        [Fact]
        public void AFiltersAnswerComesFromTheNearestChoiceAboveANode()
        {
            ItemTree tree = ItemTree.Current;
            ChestFilter filter = ChestFilter.Parse("");
            // Minerals is ticked as a category, and Coal, one of its members, is then explicitly
            // unticked.
            filter.Set(tree.Categories.Single(category => category.Key == ChestFilter.CategoryKey("Minerals")), true);
            filter.Set(tree.Find("Coal"), false);

            // CopperOre has no choice of its own, so it takes the category's tick, while Coal's
            // own untick outranks the category and Wood, with no choice above it, is refused.
            Assert.True(filter.Takes(tree.Find("CopperOre"), tree.Categories));
            Assert.False(filter.Takes(tree.Find("Coal"), tree.Categories));
            Assert.False(filter.Takes(tree.Find("Wood"), tree.Categories));
            filter.Set(tree.Find("Coal"), true);
            // Once Coal is ticked again it matches its category, and ToString writes only the
            // category entry.
            Assert.Equal("+" + ChestFilter.CategoryKey("Minerals"), filter.ToString());
        }

        private void Accept(Container chest, string item)
        {
            // The filter lives in the chest's ZDO, so it is loaded, changed and saved back; a Set
            // without the Save would be lost.
            ChestFilter filter = ChestFilter.Load(Save(chest));
            filter.Set(ItemTree.Current.Find(item), true);
            filter.Save(Save(chest));
        }

        private ChestScreen OpenAccepts(Container chest)
        {
            InventoryGui.instance.Show(chest);
            Frames.Step();
            // The gear button sits beside the stack-all button and exists only once the inventory
            // has been shown and stepped.
            Buttons(InventoryGui.instance.m_stackAllButton.transform.parent).Single(button => button.name == "TIMS gear").onClick.Invoke();
            return Screen();
        }

        private ChestScreen OpenSettings(Container chest)
        {
            ChestScreen screen = OpenAccepts(chest);
            // The settings page is reached from the accepts page's first button with an empty
            // label.
            Buttons(screen.transform.Find("Root/Accepts")).First(button => Label(button) == "").onClick.Invoke();
            return screen;
        }
    }
}
