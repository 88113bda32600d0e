// Jobs 20 to 22: the shared category file, the category editor and the item categories.
using System;
using System.IO;
using System.Linq;
using LorsaVel.TIMS;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test works on the shared category text, its file on disk at CategoriesPath and the item
    /// tree built from it.
    /// </summary>
    public class CategoryTests : Started
    {
        [Fact]
        public void TheServerReloadsTheFileWhenItsWriteTimeChangesAndSavesChangesMadeAgainstIt()
        {
            // Answered is a static event, so the counter is unsubscribed in the finally block to
            // keep other tests from adding to it.
            int told = 0;
            Action count = () => told++;
            CategoryFile.Answered += count;
            try
            {
                Assert.True(CategoryFile.CanEdit);
                Assert.StartsWith("# Moves items", File.ReadAllText(CategoriesPath));
                File.WriteAllText(CategoriesPath, "Stone = Minerals / Rocks\r\n");
                // The write time is moved a minute ahead, so it differs from the one already seen
                // and the server reloads the file within 100 frames.
                File.SetLastWriteTimeUtc(CategoriesPath, DateTime.UtcNow.AddMinutes(1));
                Frames.Run(100);
                // The text is kept with \n line ends, and the spaces around / in the category path
                // are trimmed.
                Assert.Equal("Stone = Minerals / Rocks\n", CategoryFile.Text);
                Assert.Equal(1, told);
                Assert.Equal("Minerals/Rocks", Place("Stone"));

                // The first argument is the text the change was made against; it matches, so the
                // new text is saved, the previous file is kept as .old and the tree updates at
                // once.
                CategoryFile.Change(CategoryFile.Text, "Stone = Plants");
                Assert.Equal("Stone = Plants", File.ReadAllText(CategoriesPath));
                Assert.Equal("Stone = Minerals / Rocks\r\n", File.ReadAllText(CategoriesPath + ".old"));
                Assert.Equal("Plants", Place("Stone"));
                Frames.Run(40);
                // The change itself causes a second answer within 40 frames.
                Assert.Equal(2, told);
            }
            finally
            {
                CategoryFile.Answered -= count;
            }
        }

        [Fact]
        public void AChangeMadeAgainstTextThatHasSinceChangedIsRefused()
        {
            string now = CategoryFile.Text;
            // The change is made against text that is not the current one, so both the text and
            // the file stay as they were.
            CategoryFile.Change("Stone = Plants", "Stone = Food");

            Assert.Equal(now, CategoryFile.Text);
            // The file may hold \r\n line ends, so they are stripped before comparing with the
            // text.
            Assert.Equal(now, File.ReadAllText(CategoriesPath).Replace("\r", ""));
        }

        [Fact]
        public void AClientTakesTheTextOnlyFromTheServerAndSendsItsChangesThere()
        {
            string file = File.ReadAllText(CategoriesPath);
            // Peer 7 is set up as the server, making this session a client.
            ZNet.instance.GetPeers().Add(new ZNetPeer { m_uid = 7L });
            ZNet.instance.m_isServer = false;
            ZNet.instance.m_serverPeerUid = 7L;
            Jotunn.Managers.SynchronizationManager.Instance.PlayerIsAdmin = true;
            TextWriter console = System.Console.Out;
            var log = new StringWriter();
            try
            {
                Assert.False(CategoryFile.CanEdit);
                // A text from peer 8 is ignored because only the server peer is listened to, so
                // editing stays off.
                Receive(8L, "Stone = Food");
                Assert.False(CategoryFile.CanEdit);
                Receive(7L, "Stone = Plants");
                Assert.Equal("Stone = Plants", CategoryFile.Text);
                Assert.Equal("Plants", Place("Stone"));
                // Once the server's text has arrived, editing is on, but only while the player is
                // an admin.
                Assert.True(CategoryFile.CanEdit);
                Jotunn.Managers.SynchronizationManager.Instance.PlayerIsAdmin = false;
                Assert.False(CategoryFile.CanEdit);

                // Console output is captured so the refusal logged by the server side can be
                // checked; it is restored in finally.
                System.Console.SetOut(log);
                CategoryFile.Change(CategoryFile.Text, "Stone = Food");
                Frames.Step();
                Assert.Contains("Refused a change to the categories from 1", log.ToString());
                Assert.Equal("Stone = Plants", CategoryFile.Text);
                // The refused change leaves both the text and the file on disk untouched.
                Assert.Equal(file, File.ReadAllText(CategoriesPath));
            }
            finally
            {
                System.Console.SetOut(console);
                Jotunn.Managers.SynchronizationManager.Instance.PlayerIsAdmin = false;
            }
        }

        // A package of the category file's network call arriving from a peer.
        private static void Receive(long sender, string text)
        {
            var package = new ZPackage();
            package.Write(text);
            package.SetPos(0);
            // ClientReceives is private and returns an enumerator; calling MoveNext until it ends
            // runs the whole handler at once.
            var handler = (System.Collections.IEnumerator)HarmonyLib.AccessTools.Method(typeof(CategoryFile), "ClientReceives")
                .Invoke(null, new object[] { sender, package });
            while (handler.MoveNext()) { }
        }

        [Fact]
        public void ItemsFallIntoCategoriesByTheGamesRulesAndTheTextsOverrides()
        {
            // Items without an override are placed by the game's own rules; Place gives the
            // category and group as one path.
            Assert.Equal("Minerals/Fuel", Place("Coal"));
            Assert.Equal("Minerals/Ores", Place("CopperOre"));
            Assert.Equal("Weapons/Other Weapons", Place("Club"));
            Assert.Equal("Crafting Parts/Materials", Place("Wood"));
            // Flint is added to the world here, and it lands directly under a top-level Stone
            // category, which Place returns alone.
            World.Item("Flint", 50);
            Assert.Equal("Stone", Place("Flint"));

            // The new text puts Weapons first, places Wood under Plants, and fills {kind} from the
            // prefab name: CopperOre gives Copper, so its entry is Copper Lumps.
            CategoryFile.Change(CategoryFile.Text, "@order = Weapons\n{kind}Ore = Minerals / Ores > {kind} Lumps\nWood = Plants");
            Assert.Equal("Weapons", ItemTree.Current.Categories[0].Name);
            Assert.Equal("Plants", Place("Wood"));
            Node lump = ItemTree.Current.Find("CopperOre");
            Assert.True(lump.IsEntry);
            Assert.Equal("Copper Lumps", lump.Name);
        }

        [Fact]
        public void OverridesTakeTheFirstLineThatFitsAndSetBadLinesAside()
        {
            // Bad lines: one with no =, one with an empty name, one whose entry after > is empty,
            // and one whose entry uses {size}, which its pattern does not contain.
            var rules = new CategoryOverrides("# a comment\n\nStone = Plants\nSto* = Food\nno rule here\n= Food\nX = Misc >\n" +
                "Y = Misc > {size} Things\n@order =\n@order = Food, , Plants\n@order = Misc\nEpic Loot/{kind}_Shard = Enchanting / Shards > {kind} Shards");

            Assert.Equal(new[] { "no rule here", "= Food", "X = Misc >", "Y = Misc > {size} Things" }, rules.Bad);
            // The empty @order is skipped and the blank item is dropped from the next one; the
            // later @order = Misc does not replace it.
            Assert.Equal(new[] { "Food", "Plants" }, rules.Order);
            // Names match without regard to case, and the exact Stone line wins because it comes
            // before Sto*.
            Assert.True(rules.TryGet(null, "stone", out string category, out _, out _));
            Assert.Equal("Plants", category);
            // Stoneling fits only Sto*, and this line names no mod, so it applies under any mod
            // name, Warfare included.
            Assert.True(rules.TryGet("Warfare", "Stoneling", out category, out _, out _));
            Assert.Equal("Food", category);
            // The Epic Loot line applies only to that mod's items, matched without regard to case;
            // {kind} BigFire is split at capitals into Big Fire.
            Assert.False(rules.TryGet(null, "BigFire_Shard", out _, out _, out _));
            Assert.True(rules.TryGet("epic loot", "BigFire_Shard", out category, out string group, out string entry));
            Assert.Equal(("Enchanting", "Shards", "Big Fire Shards"), (category, group, entry));
        }

        [Fact]
        public void ACreatureIsGroupedByTheEarliestBiomeItIsFoundIn()
        {
            GameObject neck = new GameObject("Neck");
            SpawnSystemList spawns = new GameObject("Spawns").AddComponent<SpawnSystemList>();
            // Neck spawns in Swamp and Meadows; Troll spawns in Meadows only after a global key is
            // set.
            spawns.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = neck, m_biome = Heightmap.Biome.Swamp | Heightmap.Biome.Meadows });
            spawns.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = new GameObject("Troll"), m_biome = Heightmap.Biome.Meadows, m_requiredGlobalKey = "defeated_eikthyr" });
            new GameObject("Spawner").AddComponent<SpawnSystem>().m_spawnLists.Add(spawns);
            var biomes = new CreatureBiomes(ZoneSystem.instance);
            GameObject crypt = new GameObject("Crypt");
            crypt.AddComponent<CreatureSpawner>().m_creaturePrefab = neck;
            // The crypt location in the Mountain holds a spawner for Neck, and it is that biome,
            // not the spawn lists', which Of returns.
            biomes.ReadLocation(crypt, Heightmap.Biome.Mountain);

            Assert.Equal("Mountain", biomes.Of("Neck", true, true));
            Assert.Equal("Meadows", biomes.Of("Troll", true, true));
            // Boar has no spawn data or location, so its biome is unknown and Of gives null.
            Assert.Null(biomes.Of("Boar", true, true));
            Assert.True(CreatureBiomes.Position("Swamp") < CreatureBiomes.Position(CreatureBiomes.Unknown));
        }

        [Fact]
        public void TheEditorMovesALineIntoANewCategoryAndApplySendsTheText()
        {
            BagGear().onClick.Invoke();
            // The second button with no label in the Accepts area opens the category editor.
            Buttons(Screen().transform.Find("Root/Accepts")).Where(button => Label(button) == "").ElementAt(1).onClick.Invoke();
            CategoryEditor editor = UnityEngine.Object.FindObjectsByType<CategoryEditor>(FindObjectsSortMode.None).Single();
            TMPro.TMP_InputField[] boxes = editor.GetComponentsInChildren<TMPro.TMP_InputField>(true);

            // Pressing the New category row makes it editable; the name typed into the third box
            // renames it when the box is left.
            Press(Rows(editor, 1).Single(row => row.Data.Node.Name == "New category"));
            boxes[2].text = "Rocks";
            boxes[2].DeactivateInputField();
            Frames.Step();
            Assert.Equal("Rocks", Rows(editor, 1)[1].Data.Node.Name);

            // Typing into the first box filters the rows so that the Stone row can be found.
            boxes[0].text = "stone";
            Row stone = Rows(editor, 0).Single(row => row.Data.Node.Name == "item_stone");
            // The drag is made with the mouse held down; the pointer is moved over the Rocks row,
            // one frame runs, then the button is released and another frame drops the row there.
            Input.Press(KeyCode.Mouse0);
            stone.GetComponent<UnityEngine.EventSystems.IBeginDragHandler>().OnBeginDrag(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
            RectTransform rocks = (RectTransform)Rows(editor, 1)[1].transform;
            Input.mousePosition = rocks.TransformPoint(rocks.rect.center);
            Frames.Step();
            Input.Release(KeyCode.Mouse0);
            Frames.Step();

            // Apply sends the edited text, which now places Stone under Rocks, shows a message and
            // closes the editor.
            Buttons(editor.transform).Single(button => Label(button) == "Apply").onClick.Invoke();
            Assert.Contains("Stone = Rocks", CategoryFile.Text);
            Assert.Equal("Rocks", Place("Stone"));
            Assert.Equal("Categories updated", MessageHud.instance.m_lastMessage);
            Assert.False(editor.gameObject.activeSelf);
        }

        private static string Place(string item)
        {
            // Gives the item's parent path, with one or two parts: a group is written with its
            // category in front, and a top-level node alone.
            Node place = ItemTree.Current.Find(item).Parent;
            return place.Parent == null ? place.Name : place.Parent.Name + "/" + place.Name;
        }
    }
}
