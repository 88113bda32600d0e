/*
 * Every test starts from an empty scene with the plug-in loaded by the example's host code; the
 * patches of an earlier test are taken out first, as a fresh game process would not hold them.
 */
using System.Linq;
using Example;
using HarmonyLib;
using LorsaVel.TIMS;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a new World from the constructor, and the assembly attribute above runs the
    /// tests one at a time, since they all share the game's static state.
    /// </summary>
    public abstract class Started
    {
        protected readonly World World;

        /// <summary>
        /// The categories file and the plug-in's settings file are deleted before each test, so
        /// every test begins from default configuration.
        /// </summary>
        protected Started() => World = Start(CategoriesPath, SettingsPath);

        /// <summary>Starts afresh, as a new game process would, without the files named.</summary>
        protected static World Start(params string[] without)
        {
            Frames.Reset();
            // UnpatchAll with the plug-in's id removes only the patches made under that id, so
            // World.Build can apply them once more without stacking duplicates.
            new Harmony(TimsPlugin.Guid).UnpatchAll(TimsPlugin.Guid);
            // Files that do not exist are skipped, so a missing file is not an error.
            foreach (string file in without.Where(System.IO.File.Exists))
                System.IO.File.Delete(file);
            return World.Build();
        }

        protected static string CategoriesPath => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "lorsavel.tims.categories.txt");

        protected static string SettingsPath => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, TimsPlugin.Guid + ".cfg");

        protected Inventory Bag => World.Player.GetInventory();

        /// <summary>
        /// The item is added by prefab name at quality 1, with zero and an empty string for the
        /// remaining arguments.
        /// </summary>
        protected void Give(Inventory inventory, string item, int amount) =>
            inventory.AddItem(item, amount, 1, 0, 0L, "");

        /// <summary>
        /// Counts by the shared name token, so "Stone" becomes "$item_stone"; this works only for
        /// items whose token follows that pattern.
        /// </summary>
        protected int Count(Inventory inventory, string item) =>
            inventory.CountItems("$item_" + item.ToLowerInvariant());

        protected ItemDrop Drop(string item, int amount, Vector3 at) =>
            ItemDrop.DropItem(World.Database.GetItemPrefab(item).GetComponent<ItemDrop>().m_itemData, amount, at, Quaternion.identity);

        /// <summary>
        /// Adds 50 at a time until no slot is empty, then raises every stack to its maximum size,
        /// so the inventory has neither a free slot nor room in any stack.
        /// </summary>
        protected void FillUp(Inventory inventory, string item)
        {
            while (inventory.HaveEmptySlot())
                Give(inventory, item, 50);
            inventory.GetAllItems().ForEach(stack => stack.m_stack = stack.m_shared.m_maxStackSize);
        }

        protected ItemDrop.ItemData Item(string name, int amount)
        {
            // The prefab's ItemData is cloned so that setting m_stack never alters the shared
            // template.
            ItemDrop.ItemData item = World.Database.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = amount;
            return item;
        }

        protected ZDO Save(Container chest) => chest.GetComponent<ZNetView>().GetZDO();

        protected int InChests(string item) => World.Chests.Sum(chest => Count(chest.GetInventory(), item));

        protected static void Click(int x, int y)
        {
            Input.Press(KeyCode.LeftControl);
            // The index y * 8 + x assumes an 8-wide player grid, so (0, 1) is child 8; control is
            // held only around this single left-down.
            UIInputHandler slot = InventoryGui.instance.m_playerGrid.m_gridRoot.GetChild(y * 8 + x).GetComponentInChildren<UIInputHandler>(true);
            slot.m_onLeftDown(slot);
            Input.Release(KeyCode.LeftControl);
        }

        protected static void Press(UnityEngine.EventSystems.IPointerClickHandler part) =>
            part.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });

        /// <summary>
        /// Searches inactive children too and returns null when the button has no text.
        /// </summary>
        protected static string Label(UnityEngine.UI.Button button) => button.GetComponentInChildren<TMPro.TMP_Text>(true)?.text;

        protected static UnityEngine.UI.Button[] Buttons(Transform under) => under.GetComponentsInChildren<UnityEngine.UI.Button>(true);

        /// <summary>
        /// Only active RowLists are counted when choosing by index, and only rows that are
        /// themselves active are returned, so rows hidden by a search are left out.
        /// </summary>
        private protected static Row[] Rows(Component under, int list) =>
            under.GetComponentsInChildren<RowList>()[list].GetComponentsInChildren<Row>().Where(row => row.gameObject.activeSelf).ToArray();

        /// <summary>
        /// Single throws unless exactly one ChestScreen exists in the scene.
        /// </summary>
        private protected static ChestScreen Screen() => Object.FindObjectsByType<ChestScreen>(FindObjectsSortMode.None).Single();

        // The gear by the armor readout, once the inventory is open.
        protected static UnityEngine.UI.Button BagGear()
        {
            // Showing the inventory with no container opens the bag alone; one frame then lets the
            // bag gear appear under the player panel.
            InventoryGui.instance.Show(null);
            Frames.Step();
            return Buttons(InventoryGui.instance.m_player).Single(button => button.name == "TIMS bag gear");
        }
    }
}
