/*
 * Draws the Inventory settings page, which reads and writes its settings through BagSlots, BagSort
 * and LeftBehind for the local player. Create builds the fixed parts once and leaves the page
 * hidden. Open shows the page and lays the slot grid out to the bag's current size. It then shows
 * the current sort and collects the lines that can be chosen for deletion. While the page is
 * active, Update rebuilds the grid if the bag's size changed and otherwise refreshes every cell.
 * Clicking a cell cycles its mark, and clicking an icon toggles whether that line is deleted, each
 * redrawing its part at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LorsaVel.TIMS;

/// <summary>
///     The Inventory settings page of the panel: the bag's slots to mark as kept or filled, the order the bag is kept
///     sorted in, and the items that are deleted on pickup.
/// </summary>
internal class BagSettings : MonoBehaviour
{
    /// <summary>
    /// Layout in page units: the grid area starts here and its height caps how tall the shown rows
    /// may be.
    /// </summary>
    private const float GridTop = -150f;
    private const float GridHeight = 280f;
    /// <summary>
    /// Largest cell size. Gap is cut from each cell so neighbours are spaced, and Edge is the side
    /// margin used when fitting the columns.
    /// </summary>
    private const float Pitch = 70f;
    private const float Gap = 6f;
    private const float Edge = 18f;
    /// <summary>
    /// Vertical positions of the sort row and of the deletion text.
    /// </summary>
    private const float SortTop = -456f;
    private const float DeleteTop = -500f;

    private RectTransform _grid;
    private RectTransform _board;
    private float _width;
    private int _columns;
    private int _rows;
    /// <summary>
    /// One entry per shown slot, destroyed and rebuilt by Build.
    /// </summary>
    private readonly List<Cell> _cells = [];
    private PickList _sort;
    private Button _direction;
    private TMP_Text _deletes;
    private TMP_Text _none;
    private IconGrid _icons;
    /// <summary>
    /// Lines that can be chosen for deletion, gathered afresh on each Open.
    /// </summary>
    private List<Node> _lines = [];

    private static readonly Color Red = new(0.7f, 0.13f, 0.08f);
    /// <summary>
    /// Faded colour for the icon and stack text of slots that cannot be marked; its alpha is also
    /// used alone for the text.
    /// </summary>
    private static readonly Color Barred = new(0.6f, 0.6f, 0.6f, 0.4f);

    /// <summary>The panel's page, with the bag's slots and the settings that are about it.</summary>
    public static BagSettings Create(Transform panel, float width, float height, float margin)
    {
        RectTransform page = Ui.Rect("Inventory settings", panel, Vector2.zero, width, height);
        BagSettings settings = page.gameObject.AddComponent<BagSettings>();
        // The usable width with a margin taken off each side; labels, the grid and the icon grid
        // all use it.
        settings._width = width - 2 * margin;

        Ui.Label(page, new Vector2(margin, -56f), settings._width, 28f, 18).text = "Click a slot to change it.";
        Legend(page, SlotMark.Keep, "Ignores Quick Sort", new Vector2(margin, -92f));
        Legend(page, SlotMark.Fill, "Ignores Quick Sort, Auto Refills from chests", new Vector2(margin + 220f, -92f));

        settings._grid = Ui.Rect("Slots", page, new Vector2(margin, GridTop), settings._width, GridHeight);
        settings._board = MakeBoard(settings._grid);

        Ui.Label(page, new Vector2(margin, SortTop), 130f, 32f, 18).text = "Keep sorted by";
        // Starts without text; ShowSort names the direction.
        settings._direction = Ui.TextButton(page, string.Empty, new Vector2(margin + 298f, SortTop), 140f, 32f,
            () =>
            {
                Player local = Player.m_localPlayer;
                // The direction only, so whatever key you sort by is still there.
                BagSort.Set(local, BagSort.Get(local), !BagSort.IsUp(local));
                settings.ShowSort();
            });

        settings._deletes = Ui.Label(page, new Vector2(margin, DeleteTop), settings._width, 28f, 18);
        settings._icons = IconGrid.Create(page, new Vector2(margin, -532f), settings._width, 100f);
        settings._icons.BorderColor = Red; // a chosen line stands out by its border
        settings._icons.OnClick = settings.ChooseDeleted;
        settings._icons.OnHover = settings.Describe;
        settings._none = Ui.Label(page, new Vector2(margin, -568f), settings._width, 28f, 16,
            TextAlignmentOptions.Center);
        settings._none.text = "Tick what not to pick up to choose what gets deleted instead.";

        // The chosen index is cast straight to SortBy, and ShowSort passes (int)by back, so these
        // names must follow the order of SortBy's values.
        settings._sort = PickList.Create(page, new[] { "Nothing", "Name", "Type", "Weight", "Quantity", "Value" },
            new Vector2(margin + 138f, SortTop), 150f, 32f);
        settings._sort.OnChoose = (by) =>
        {
            Player local = Player.m_localPlayer;
            BagSort.Set(local, (SortBy)by, BagSort.IsUp(local));
            settings.ShowSort();
        };
        // Hidden until Open is called.
        page.gameObject.SetActive(value: false);
        return settings;
    }

    /// <summary>A backdrop behind the slots, in the player panel's own art where it can be found.</summary>
    private static RectTransform MakeBoard(Transform grid)
    {
        Image board = Ui.Picture(grid, Vector2.zero, 0f);
        board.color = new Color(0f, 0f, 0f, 0.5f);
        // If the player panel has no "Bkg" child with an Image, the board stays plain
        // half-transparent black.
        Transform bag = InventoryGui.instance.m_player.Find("Bkg");
        if (bag != null && bag.TryGetComponent(out Image art))
        {
            Copy(art, board);
            // The copied art is darkened to three quarters of its colour so the cells stand out on
            // it.
            board.color *= new Color(0.75f, 0.75f, 0.75f);
        }

        return board.rectTransform;
    }

    private static void Copy(Image from, Image to)
    {
        to.sprite = from.sprite;
        to.type = from.type;
        to.pixelsPerUnitMultiplier = from.pixelsPerUnitMultiplier;
        to.material = from.material;
        to.color = from.color;
    }

    private static void Legend(Transform page, SlotMark mark, string text, Vector2 topLeft)
    {
        // The legend swatch uses the same tint as a marked slot, so it matches the grid.
        Ui.Picture(page, topLeft + new Vector2(0f, -2f), 22f, Ui.Art("stain.png")).color = SlotTint.ColorOf(mark, SlotTint.Strong);
        Ui.Label(page, topLeft + new Vector2(28f, 0f), 400f, 26f).text = text;
    }

    public void Open()
    {
        gameObject.SetActive(value: true);
        // The grid is built first so it fits the bag as it is now, before anything is shown on it.
        Build();
        ShowSort();
        ChestFilter left = LeftBehind.Load(Player.m_localPlayer);
        // A new list is started, so lines gathered on an earlier Open do not carry over.
        _lines = [];
        ItemTree.Current.Categories.ForEach((Node category) => Collect(left, category));
        // The hint is shown only when no line qualifies.
        _none.gameObject.SetActive(_lines.Count == 0);
        _icons.Show(_lines, ChosenLines(), true);
        // With nothing hovered, the text lists the chosen lines.
        Describe(null);
    }

    public void Close()
    {
        _sort.Close();
        gameObject.SetActive(value: false);
    }

    private void ShowSort()
    {
        SortBy by = BagSort.Get(Player.m_localPlayer);
        _sort.Show((int)by);

        _direction.gameObject.SetActive(AutoSort.HasDirection(by));
        // A true IsUp reads as "Low to high".
        _direction.GetComponentInChildren<TMP_Text>(true).text = BagSort.IsUp(Player.m_localPlayer) ? "Low to high" : "High to low";
    }

    private void Collect(ChestFilter left, Node node)
    {
        // Every line with an icon that is ticked off for pickup and can be deleted instead.
        if (node.IsLine && node.Icon != null && left.IsTicked(node) && LeftBehind.CanDelete(node))
        {
            _lines.Add(node);
        }

        // Recursion goes through every child whether or not the node is a line itself, so lines at
        // any depth are found.
        node.Children.ForEach((Node child) => Collect(left, child));
    }

    private List<Node> ChosenLines()
    {
        HashSet<string> deleted = LeftBehind.Deleted(Player.m_localPlayer);
        // Only saved keys that are among the collected lines count, so a deleted key with no shown
        // line is not listed here.
        return _lines.Where((Node line) => deleted.Contains(line.Key)).ToList();
    }

    private void ChooseDeleted(Node line)
    {
        // Toggles the line: one already chosen is unset, and any other is set.
        bool isDeleted = !ChosenLines().Contains(line);
        LeftBehind.SetDeleted(Player.m_localPlayer, line, isDeleted);
        _icons.Show(_lines, ChosenLines(), false);
        Describe(null);
    }

    private void Describe(Node hovered)
    {
        // A hovered line is named alone; otherwise the chosen ones are.
        List<Node> lines = hovered != null ? [hovered] : ChosenLines();
        // Up to four names are listed. For example, six chosen lines give four names followed by "
        // and 2 more".
        _deletes.text = "Deletes on pickup: " + (lines.Count == 0 ? "nothing chosen" : string.Join(", ", lines.Take(4).Select((Node line) => line.Name).ToArray()) + (lines.Count > 4 ? " and " + (lines.Count - 4).ToString() + " more" : string.Empty));
    }

    /// <summary>Lays the grid out to the bag as it is now, showing the top row and every row with a slot that can be marked.</summary>
    private void Build()
    {
        Player player = Player.m_localPlayer;
        Inventory bag = player.GetInventory();
        _columns = bag.GetWidth();
        _rows = bag.GetHeight();
        foreach (Cell old in _cells)
        {
            // Old cells are destroyed before the new layout, since the size or the set of shown
            // rows may have changed.
            Destroy(old.Button.gameObject);
        }

        _cells.Clear();
        List<int> shown = Enumerable.Range(0, _rows)
            .Where((int y) => y == 0 || Enumerable.Range(0, _columns).Any((int x) => BagSlots.CanMark(player, new Vector2i(x, y)))).ToList();
        // Fits the columns across the width without exceeding Pitch. A width of 600 with 8 columns
        // gives (600 - 36) / 8 = 70.5, so the size is 70.
        float size = Mathf.Min(Pitch, (_width - 2 * Edge) / _columns);
        // Also fits the shown rows into GridHeight. Four rows allow 280 / 4 = 70, while five allow
        // only 56.
        float fitted = Mathf.Min(size, GridHeight / shown.Count);
        // Centres the cells. Gap is added back because the last cell's gap is not drawn. With a
        // width of 600, 8 columns and a size of 70, this gives (600 - 560 + 6) / 2 = 23.
        float left = (_width - _columns * fitted + Gap) / 2f;
        // The board reaches 18 units past the cells on every side.
        Ui.Place(_board, _grid, new Vector2(left - Edge, Edge), _columns * fitted - Gap + 2 * Edge, shown.Count * fitted - Gap + 2 * Edge);

        // The real inventory's own slot, so the cells look like it.
        Button model = InventoryGui.instance.m_playerGrid.m_elementPrefab.GetComponent<InventoryElement>().m_button;
        for (int i = 0; i < shown.Count; i++)
        {
            for (int x = 0; x < _columns; x++)
            {
                // A cell sits at its shown position i, but its At keeps the bag's real row
                // shown[i], so clicks and refreshes address the right slot.
                _cells.Add(MakeCell(new Vector2i(x, shown[i]), new Vector2(left + x * fitted, -i * fitted), fitted - Gap,
                    model));
            }
        }

        // Fills the new cells with icons, stack sizes and tints.
        Refresh();
    }

    /// <summary>
    ///     A slot: a square button in the inventory slot's art, with the item's icon and stack size inside it and the
    ///     tint of its mark.
    /// </summary>
    private Cell MakeCell(Vector2i at, Vector2 topLeft, float size, Button model)
    {
        RectTransform square = Ui.Rect("Slot", _grid, topLeft, size, size);
        Cell cell = new()
        {
            At = at,
            Button = square.gameObject.AddComponent<Button>()
        };
        Image slot = square.gameObject.AddComponent<Image>();
        if (model.targetGraphic is Image art)
        {
            Copy(art, slot);
        }

        cell.Button.targetGraphic = slot;
        ColorBlock look = model.colors;
        // Selected and disabled look like normal, so a cell that cannot be marked keeps the slot
        // art, and the faded icon alone shows that it is barred.
        look.selectedColor = look.disabledColor = look.normalColor;
        cell.Button.colors = look;
        // The closure captures this cell's bag position.
        cell.Button.onClick.AddListener(() => Click(at));
        cell.Icon = Ui.Picture(square, new Vector2(4f, -4f), size - 8f);
        cell.Icon.preserveAspect = true;
        // The stack text sits in a 20-unit strip along the bottom edge of the square.
        cell.Amount = Ui.Label(square, new Vector2(0f, 20f - size), size, 20f, 14, TextAlignmentOptions.Center);
        cell.Tint = SlotTint.Add(square.gameObject, SlotTint.Strong);
        return cell;
    }

    private void Click(Vector2i at)
    {
        Player player = Player.m_localPlayer;
        // The slot is checked again because it may have become unmarkable since the last refresh.
        if (player == null || !BagSlots.CanMark(player, at))
        {
            return;
        }

        SlotMark now = BagSlots.MarkOf(player, at);
        // Each click moves one step through None, then Keep, then Fill, then back to None.
        BagSlots.SetMark(player, at, now == SlotMark.None ? SlotMark.Keep : now == SlotMark.Keep ? SlotMark.Fill : SlotMark.None);
        Refresh();
    }

    /// <summary>
    /// Unity calls this every frame only while the page is active, so this refresh runs only while
    /// the page is shown.
    /// </summary>
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }

        // The bag can change size while this is open.
        if (player.GetInventory().GetWidth() != _columns || player.GetInventory().GetHeight() != _rows)
        {
            // A change of bag size rebuilds the whole grid, and Build refreshes the cells itself.
            Build();
        }
        else
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        Player player = Player.m_localPlayer;
        foreach (Cell cell in _cells)
        {
            bool free = BagSlots.CanMark(player, cell.At);
            ItemDrop.ItemData item = player.GetInventory().GetItemAt(cell.At.x, cell.At.y);
            cell.Button.interactable = free;
            cell.Icon.enabled = item != null;
            // The item stays visible in a slot that cannot be marked, but faded.
            cell.Icon.color = free ? Color.white : Barred;
            if (item != null)
            {
                cell.Icon.sprite = item.GetIcon();
            }

            // Only stackable items show a count, such as "12/50".
            string amount = item != null && item.m_shared.m_maxStackSize > 1
                ? item.m_stack + "/" + item.m_shared.m_maxStackSize
                : string.Empty;
            // Assigned only when it differs, since this runs every frame.
            if (cell.Amount.text != amount)
            {
                cell.Amount.text = amount;
            }

            cell.Amount.alpha = free ? 1f : Barred.a;
            // The tint is redrawn from the slot's current mark.
            cell.Tint.Show(player, cell.At);
        }
    }

    /// <summary>
    /// What a shown slot needs for refreshing: its bag position and its UI parts.
    /// </summary>
    private class Cell
    {
        public Vector2i At;
        public Button Button;
        public SlotTint Tint;
        public Image Icon;
        public TMP_Text Amount;
    }
}
