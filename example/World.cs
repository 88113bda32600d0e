/*
 * Does the host's part of a start: builds a small world on the game stand-in (a server, the object
 * database with a few items and a recipe, the local player, a workbench with its area, chests
 * placed by the player, a smelter), loads the plug-in the way BepInEx does and wakes the inventory
 * screen. The example runs it; the tests reuse it.
 */
using System.Collections.Generic;
using LorsaVel.TIMS;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public class World
    {
        /// <summary>
        /// Creator id that Build and Chest give every piece they place (the workbench, each chest
        /// and the smelter), so all of them carry the same creator.
        /// </summary>
        public const long PlayerId = 1L;
        public Player Player;
        public CraftingStation Workbench;
        /// <summary>
        /// Filled only by Chest, in call order; Build adds two, so a freshly built world holds two
        /// chests unless a caller adds more.
        /// </summary>
        public readonly List<Container> Chests = new List<Container>();
        public Smelter Smelter;
        public ObjectDB Database;
        public TimsPlugin Plugin;
        /// <summary>An inactive root: prefabs under it stay asleep, and their copies wake.</summary>
        public GameObject Prefabs;

        /// <summary>Makes an item prefab: an object on the item layer with a rigidbody, a collider, a network view and an item drop.</summary>
        public GameObject Item(string name, int maxStack, float weight = 1f, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
        {
            // The layer is looked up by its name "item" rather than a fixed number.
            var prefab = new GameObject(name) { layer = LayerMask.NameToLayer("item") };
            // Parenting under the inactive Prefabs root keeps the prefab asleep; false keeps its
            // local placement instead of its world position.
            prefab.transform.SetParent(Prefabs.transform, false);
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<ZNetView>();
            var drop = prefab.AddComponent<ItemDrop>();
            // The token is "$item_" plus the lowercased name, so "CopperOre" gives
            // "$item_copperore".
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_maxStackSize = maxStack;
            drop.m_itemData.m_shared.m_weight = weight;
            drop.m_itemData.m_shared.m_itemType = type;
            // Each item gets its own new blank icon from Icon.
            drop.m_itemData.m_shared.m_icons = new[] { Icon() };
            // The item's drop prefab is the prefab itself.
            drop.m_itemData.m_dropPrefab = prefab;
            // Registered in the object database and in the network scene's prefab list; the second
            // needs ZNetScene.instance, which is why Build makes the scene object before the first
            // item.
            Database.m_items.Add(prefab);
            ZNetScene.instance.m_prefabs.Add(prefab);
            return prefab;
        }

        /// <summary>A chest placed by the local player at a point.</summary>
        public Container Chest(Vector3 at)
        {
            var go = new GameObject("piece_chest_wood");
            go.transform.position = at;
            go.AddComponent<ZNetView>();
            // The chest carries PlayerId as its creator, as the workbench and smelter do.
            go.AddComponent<Piece>().SetCreator(PlayerId);
            var chest = go.AddComponent<Container>();
            Chests.Add(chest);
            return chest;
        }

        /// <summary>
        /// Order matters: Item reaches ZNetScene.instance, so the scene object comes first, and the
        /// recipe needs the Club prefab and the workbench, so both are made before it.
        /// </summary>
        public static World Build()
        {
            var world = new World();
            // Made inactive before anything is parented to it, so item, sign and slot prefabs
            // placed under it stay asleep.
            world.Prefabs = new GameObject("_Prefabs");
            world.Prefabs.SetActive(false);
            new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            world.Database = new GameObject("_GameMain").AddComponent<ObjectDB>();
            new GameObject("Game").AddComponent<Game>();
            new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();

            // The host loads the plug-in before the world's objects wake.
            world.Plugin = new GameObject("BepInEx_Manager").AddComponent<TimsPlugin>();
            new GameObject("_NetScene").AddComponent<ZNet>();

            // Stack sizes are 50 for wood, stone and coal and 30 for ore and bars; the club stacks
            // to 1 and weighs 2, while the rest weigh the default 1.
            GameObject wood = world.Item("Wood", 50);
            GameObject stone = world.Item("Stone", 50);
            GameObject ore = world.Item("CopperOre", 30);
            GameObject bar = world.Item("Copper", 30);
            GameObject coal = world.Item("Coal", 50);
            world.Item("Club", 1, 2f, ItemDrop.ItemData.ItemType.OneHandedWeapon);

            // The bench gets no position, so it stands at the origin, 3 units from the first chest
            // and 4 from the second.
            var bench = new GameObject("piece_workbench");
            bench.AddComponent<ZNetView>();
            bench.AddComponent<Piece>().SetCreator(PlayerId);
            world.Workbench = bench.AddComponent<CraftingStation>();
            world.Workbench.m_name = "$piece_workbench";
            // The area marker is a child placed at the bench's own position.
            world.Workbench.m_areaMarker = new GameObject("AreaMarker");
            world.Workbench.m_areaMarker.transform.SetParent(bench.transform, false);

            var recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_Club";
            recipe.m_item = world.Database.GetItemPrefab("Club").GetComponent<ItemDrop>();
            recipe.m_craftingStation = world.Workbench;
            // The club costs 30 wood; with wood stacking to 50, one stack covers one craft.
            recipe.m_resources = new[] { new Piece.Requirement { m_resItem = wood.GetComponent<ItemDrop>(), m_amount = 30 } };
            world.Database.m_recipes.Add(recipe);

            // Both chests lie on the x axis on either side of the bench, 7 units apart.
            world.Chest(new Vector3(3f, 0f, 0f));
            world.Chest(new Vector3(-4f, 0f, 0f));

            var smelter = new GameObject("smelter");
            // Kept inactive until its fuel, conversion and switches are set, so the Smelter
            // component wakes only when the object is activated below, with those fields in place.
            smelter.SetActive(false);
            smelter.transform.position = new Vector3(0f, 0f, 5f);
            smelter.AddComponent<ZNetView>();
            var furnace = smelter.AddComponent<Piece>();
            furnace.SetCreator(PlayerId);
            furnace.m_name = "$piece_smelter";
            furnace.m_icon = Icon();
            // The smelter object itself is also listed among the network scene's prefabs.
            ZNetScene.instance.m_prefabs.Add(smelter);
            world.Smelter = smelter.AddComponent<Smelter>();
            world.Smelter.m_fuelItem = coal.GetComponent<ItemDrop>();
            // One conversion: copper ore into copper bars, with coal as the fuel.
            world.Smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = ore.GetComponent<ItemDrop>(), m_to = bar.GetComponent<ItemDrop>() });
            // Each switch is a child object named add_ore or add_fuel under the smelter.
            world.Smelter.m_addOreSwitch = Part<Switch>("add_ore", smelter.transform);
            world.Smelter.m_addWoodSwitch = Part<Switch>("add_fuel", smelter.transform);
            smelter.SetActive(true);

            // The sign is a prefab under the sleeping root, given a text widget with a font and
            // listed in the network scene; no sign is placed in the world.
            var sign = new GameObject("sign");
            sign.transform.SetParent(world.Prefabs.transform, false);
            var text = Part<TMPro.TextMeshProUGUI>("Text", sign.transform);
            text.font = new TMPro.TMP_FontAsset();
            sign.AddComponent<Sign>().m_textWidget = text;
            ZNetScene.instance.m_prefabs.Add(sign);
            // The camera stands 2 up and 3 back from the origin.
            new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 2f, -3f);

            var player = new GameObject("Player");
            player.AddComponent<ZNetView>();
            world.Player = player.AddComponent<Player>();
            // The local player is set before OnSpawned(true) is called on it.
            Player.m_localPlayer = world.Player;
            world.Player.OnSpawned(true);

            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("Chat").AddComponent<Chat>();
            // The screen is built after the player exists, and one Frames.Step runs before the
            // world is returned.
            world.Screen();
            Frames.Step();
            return world;
        }
    
        /// <summary>
        /// A 32 by 32 texture cut whole into a sprite with its pivot in the middle; each call makes
        /// a new one.
        /// </summary>
        private static Sprite Icon() => Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));

        private static T Part<T>(string name, Transform parent) where T : Component
        {
            // The object is created with a RectTransform, so Part<RectTransform> gets that one
            // back through TryGetComponent instead of adding a second; any other T is added.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.TryGetComponent(out T made) ? made : go.AddComponent<T>();
        }

        private static Button Button(string name, Transform parent)
        {
            var button = Part<Button>(name, parent);
            // The label is a child named Text that shows the button's own name.
            Part<TMPro.TextMeshProUGUI>("Text", button.transform).text = name;
            return button;
        }

        /// <summary>The inventory screen as the game's prefab lays it out: the bag, the container panel and a slot prefab.</summary>
        public void Screen()
        {
            // The root stays inactive while InventoryGui's fields are filled and is activated only
            // at the end, so the screen's components wake with everything set.
            var root = new GameObject("InventoryGui", typeof(RectTransform));
            root.SetActive(false);
            // Its parent is a fresh IngameGui object carrying a Canvas and a CanvasScaler.
            root.transform.SetParent(new GameObject("IngameGui", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler)).transform, false);
            var gui = root.AddComponent<InventoryGui>();

            // The slot prefab sleeps under the Prefabs root, and both grids get it as their
            // element prefab.
            var element = Part<InventoryElement>("InventoryElement", Prefabs.transform);
            Transform slot = element.transform;
            ((RectTransform)slot).sizeDelta = new Vector2(64f, 64f);
            // The slot's parts are named children, each wired into the matching InventoryElement
            // field.
            element.m_button = slot.gameObject.AddComponent<Button>();
            slot.gameObject.AddComponent<UIInputHandler>();
            element.m_tooltip = slot.gameObject.AddComponent<UITooltip>();
            element.m_icon = Part<Image>("icon", slot);
            element.m_amount = Part<TMPro.TextMeshProUGUI>("amount", slot);
            element.m_quality = Part<TMPro.TextMeshProUGUI>("quality", slot);
            element.m_durability = Part<GuiBar>("durability", slot);
            element.m_equiped = Part<Image>("equiped", slot);
            element.m_queued = Part<Image>("queued", slot);
            element.m_noteleport = Part<Image>("noteleport", slot);
            element.m_food = Part<Image>("foodicon", slot);
            // The selection mark is kept as a GameObject, taken from a plain RectTransform child.
            element.m_selected = Part<RectTransform>("selected", slot).gameObject;
            Part<TMPro.TextMeshProUGUI>("binding", slot);

            // The recipe element prefab also sleeps under Prefabs, and its name text gets a font.
            gui.m_recipeElementPrefab = Part<RectTransform>("RecipeElement", Prefabs.transform).gameObject;
            Part<TMPro.TextMeshProUGUI>("name", gui.m_recipeElementPrefab.transform).font = new TMPro.TMP_FontAsset();
            gui.m_recipeName = Part<TMPro.TextMeshProUGUI>("RecipeName", root.transform);
            // The bag panel is 600 by 300, with a background image, an armor label and the player
            // grid.
            gui.m_player = Part<RectTransform>("Player", root.transform);
            gui.m_player.sizeDelta = new Vector2(600f, 300f);
            Part<Image>("Bkg", gui.m_player);
            gui.m_armor = Part<TMPro.TextMeshProUGUI>("Armor", gui.m_player);
            gui.m_playerGrid = Grid("PlayerGrid", gui.m_player, element.gameObject);

            // The container panel is 600 by 200 and sits 300 up in local space, above the bag
            // panel.
            gui.m_container = Part<RectTransform>("Container", root.transform);
            gui.m_container.sizeDelta = new Vector2(600f, 200f);
            gui.m_container.localPosition = new Vector3(0f, 300f, 0f);
            gui.m_containerName = Part<TMPro.TextMeshProUGUI>("container_name", gui.m_container);
            gui.m_containerWeight = Part<TMPro.TextMeshProUGUI>("Weight", gui.m_container);
            gui.m_takeAllButton = Button("TakeAll", gui.m_container);
            gui.m_stackAllButton = Button("StackAll", gui.m_container);
            gui.m_containerGrid = Grid("ContainerGrid", gui.m_container, element.gameObject);
            // The split dialog is hidden before the root wakes.
            gui.m_splitDialog = Part<SplitDialog>("SplitDialog", root.transform);
            gui.m_splitDialog.gameObject.SetActive(false);
            root.SetActive(true);
        }

        private static InventoryGrid Grid(string name, Transform parent, GameObject element)
        {
            // Every grid is 560 by 280 and gets children named Root and TooltipAnchor, wired as
            // its grid root and tooltip anchor.
            var grid = Part<InventoryGrid>(name, parent);
            ((RectTransform)grid.transform).sizeDelta = new Vector2(560f, 280f);
            grid.m_elementPrefab = element;
            grid.m_gridRoot = Part<RectTransform>("Root", grid.transform);
            grid.m_tooltipAnchor = Part<RectTransform>("TooltipAnchor", grid.transform);
            return grid;
        }
    }
}
