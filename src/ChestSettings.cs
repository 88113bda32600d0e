/*
 * Builds a chest's settings page once and then reuses it for whichever chest is opened. Create
 * lays out every control, and each control's handler writes straight to the chest's ZDO through
 * ChestLabel, Supplies or AutoSort, then reads the stored value back to redraw. The handlers use
 * _chest and _zdo, so Open has to run before any control is touched. Open refreshes each control
 * from the ZDO and hides the icon part for chests that cannot show one. Close drops text focus and
 * closes the sort list before hiding the page.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LorsaVel.TIMS;

/// <summary>The page of a chest's own settings: its name, icon, uses and sorting.</summary>
internal class ChestSettings
{
    /// <summary>The width of every side's button.</summary>
    private const float SideWidth = 76;

    /// <summary>Where the icon grid starts.</summary>
    private const float IconsTop = -148;

    /// <summary>The height of the icon grid.</summary>
    private const float IconsHeight = 100;

    /// <summary>Where the station lists start.</summary>
    private const float StationsTop = -72;

    /// <summary>Where the "Keep sorted by" row starts.</summary>
    private const float SortTop = -618;

    /// <summary>
    /// The text of each side's button, kept so ShadeSides can recolour them.
    /// </summary>
    private readonly Dictionary<ChestSide, TMP_Text> _sides = new Dictionary<ChestSide, TMP_Text>();
    /// <summary>
    /// The tick image of each use's checkbox, filled by AddUse; ShowUses sets its enabled flag to
    /// show whether the use is on.
    /// </summary>
    private readonly Dictionary<Use, Image> _used = new Dictionary<Use, Image>();
    private static readonly Color Faded = new Color(0.6f, 0.55f, 0.47f);

    /// <summary>The page itself.</summary>
    public RectTransform Page { get; private set; }

    /// <summary>True while the player is writing the chest's name.</summary>
    public bool IsTyping => _name.isFocused;

    private Container _chest;
    private ZDO _zdo;

    /// <summary>
    /// Ticked lines that have an icon, rebuilt by Open and reused by ChooseIcon to redraw the grid.
    /// </summary>
    private List<Node> _lines;

    private TMP_InputField _name;
    private Image _showsName;

    private RectTransform _namePart;
    private RectTransform _iconPart;
    private TMP_Text _iconText;
    private TMP_Text _none;
    private IconGrid _icons;
    private RectTransform _uses;
    private PickList _sort;
    private Button _direction;
    private StationBox _refills;
    private StationBox _pulls;

    public static ChestSettings Create(Transform panel, float width, float height, float margin)
    {
        // Every part is a full-page rect at the origin, and its children carry their own offsets.
        var settings = new ChestSettings { Page = Ui.Rect("Settings", panel, Vector2.zero, width, height) };
        float inner = width - 2 * margin;

        RectTransform namePart = settings._namePart = Ui.Rect("Name", settings.Page, Vector2.zero, width, height);

        Ui.Label(namePart, new Vector2(margin, -62), 70, 32, 18, TextAlignmentOptions.MidlineLeft).text = "Name";
        settings._name = Ui.TextBox(namePart, new Vector2(margin + 70, -62), 360, 32, string.Empty);
        settings._name.characterLimit = ChestLabel.LongestName;

        // Returning '\0' from onValidateInput drops the typed letter.
        settings._name.onValidateInput = (text, at, letter) => ChestLabel.IsAllowed(letter) ? letter : '\0';
        // Each change is saved at once; Open uses SetTextWithoutNotify so loading a name does not
        // write it back.
        settings._name.onValueChanged.AddListener(name => ChestLabel.SetName(settings._zdo, name));

        RectTransform iconPart = settings._iconPart = Ui.Rect("Icon", settings.Page, Vector2.zero, width, height);

        settings._showsName = Ui.CheckBox(iconPart, "Show on chest", new Vector2(margin + 452, -64), 250, 28, () =>
        {
            // Flips the stored flag, then shows the re-read value so the tick always matches what
            // is stored.
            ChestLabel.SetShowsName(settings._zdo, !ChestLabel.ShowsName(settings._zdo));
            settings._showsName.enabled = ChestLabel.ShowsName(settings._zdo);
        });

        ChestSide[] sides = (ChestSide[])Enum.GetValues(typeof(ChestSide));

        // The side buttons end at the right margin.
        float placeTop = margin + inner - sides.Length * (SideWidth + 4) + 4;

        // The label's width shrinks as the side buttons take more of the row.
        settings._iconText = Ui.Label(iconPart, new Vector2(margin, -106), placeTop - margin - IconsHeight, 32, 18, TextAlignmentOptions.MidlineLeft);
        Ui.Label(iconPart, new Vector2(placeTop - 92, -106), 84, 32, 18, TextAlignmentOptions.MidlineRight).text = "Show on";

        foreach (ChestSide side in sides)
        {
            // The foreach variable is fresh on each pass, so each button's lambda keeps its own
            // side.
            Button button = Ui.TextButton(iconPart, side.ToString(), new Vector2(placeTop, -106), SideWidth, 32,
                () => settings.ChooseSide(side));
            settings._sides[side] = button.GetComponentInChildren<TMP_Text>(true);
            placeTop += SideWidth + 4;
        }

        settings._icons = IconGrid.Create(iconPart, new Vector2(margin, IconsTop), inner, IconsHeight);
        settings._icons.OnClick = settings.ChooseIcon;
        settings._icons.OnHover = settings.Describe;

        settings._none = Ui.Label(iconPart, new Vector2(margin, -184), inner, 28, 16, TextAlignmentOptions.Center);
        settings._none.text = "Tick what this chest accepts to choose an icon.";

        // Open moves this rect up or down depending on whether the icon part is shown.
        settings._uses = Ui.Rect("Uses", settings.Page, Vector2.zero, width, height);

        settings.AddUse(Use.Craft, "Use for Crafting", new Vector2(margin, 0), 205);
        settings.AddUse(Use.Build, "Use for Building", new Vector2(margin + 215, 0), 205);
        settings.AddUse(Use.Load, "Use for Loading Stations", new Vector2(margin + 430, 0), 280);
        settings.AddUse(Use.Pickup, "Auto Pickup", new Vector2(margin, -34), 205);
        settings.AddUse(Use.Refill, "Auto Refill", new Vector2(margin + 215, -34), 205);
        settings.AddUse(Use.Pull, "Auto Pull", new Vector2(margin + 430, -34), 280);

        // Both station boxes belong to _uses, so they move with it.
        settings._refills = StationBox.Create(settings._uses, Use.Refill, "Refills", "No station in range uses what this chest accepts.", margin, inner);
        settings._pulls = StationBox.Create(settings._uses, Use.Pull, "Pulls from", "Nothing in range makes what this chest accepts.", margin, inner);

        Ui.Label(settings.Page, new Vector2(margin, SortTop), 130, 32, 18, TextAlignmentOptions.MidlineLeft).text = "Keep sorted by";

        settings._direction = Ui.TextButton(settings.Page, string.Empty, new Vector2(margin + 298, SortTop), 140, 32,
            () =>
            {
                // Keeps the sort key and flips only the direction.
                AutoSort.Set(settings._chest, settings._zdo, AutoSort.Get(settings._zdo), !AutoSort.IsUp(settings._zdo));
                settings.ShowSort();
            });
        // Parented to the page rather than _uses, so it stays on the sort row wherever _uses is
        // moved.
        settings.AddUse(Use.Void, "Auto Void", new Vector2(margin + 452, SortTop - 2), 205, settings.Page);

        // The options are cast to and from SortBy by index, so their order must follow that enum's
        // values.
        settings._sort = PickList.Create(settings.Page, new[] { "Nothing", "Name", "Type", "Weight", "Quantity", "Value" },
            new Vector2(margin + 138, SortTop), 150, 32);
        settings._sort.OnChoose = by =>
        {
            AutoSort.Set(settings._chest, settings._zdo, (SortBy)by, AutoSort.IsUp(settings._zdo));
            settings.ShowSort();
        };

        // Hidden until Open.
        settings.Page.gameObject.SetActive(false);

        return settings;
    }

    public void Open(Container chest, ZDO zdo)
    {
        _chest = chest;
        _zdo = zdo;

        ShowUses();

        // The placeholder shows the chest's own localized name while no name is set.
        _name.SetTextWithoutNotify(ChestLabel.GetName(zdo));
        _showsName.enabled = ChestLabel.ShowsName(zdo);
        ((TMP_Text)_name.placeholder).text = Localization.instance.Localize(chest.m_name);

        Page.gameObject.SetActive(true);

        ShowStations();
        ShowSort();

        bool iconable = ChestLabel.CanShowIcon(chest);

        _iconPart.gameObject.SetActive(iconable);
        // Without the icon part, the uses move up from -262 to -106 to close the gap.
        _uses.anchoredPosition = new Vector2(0, iconable ? -262 : -106);

        if (!iconable)
        {
            return;
        }

        // Every ticked line with an icon, in ItemTree's order.
        ChestFilter filter = ChestFilter.Load(zdo);
        // Collected afresh on each Open, from the filter stored on this chest.
        _lines = new List<Node>();
        ItemTree.Current.Categories.ForEach(category => Collect(filter, category));
        // The hint shows only when no ticked line has an icon.
        _none.gameObject.SetActive(_lines.Count == 0);

        ShadeSides();
        _icons.Show(_lines, new[] { ChestLabel.GetIcon(_zdo) }, true);
        // Passing null makes the text show the stored icon.
        Describe(null);
    }

    public void Close()
    {
        _name.DeactivateInputField();
        _sort.Close();
        Page.gameObject.SetActive(false);
    }

    /// <summary>
    /// Depth-first, with a node checked before its children, so lines come out in the tree's order.
    /// </summary>
    private void Collect(ChestFilter filter, Node node)
    {
        if (node.IsLine && node.Icon != null && filter.IsTicked(node))
        {
            _lines.Add(node);
        }

        node.Children.ForEach(child => Collect(filter, child));
    }

    private void ChooseIcon(Node line)
    {
        // Choosing the current icon again clears it.
        Node icon = ChestLabel.GetIcon(_zdo) == line ? null : line;

        // Stored first, then the grid is redrawn with the new choice selected, or with none when
        // it was cleared.
        ChestLabel.SetIcon(_zdo, icon);
        _icons.Show(_lines, new[] { icon }, false);
        Describe(null);
    }

    /// <summary>
    /// Without a parent the checkbox goes on _uses.
    /// </summary>
    private void AddUse(Use use, string text, Vector2 topLeft, float width, Transform parent = null)
    {
        _used[use] = Ui.CheckBox(parent != null ? parent : _uses, text, topLeft, width, 28, () =>
        {
            // Toggles against IsUsed, which is given the chest as well as the ZDO, then redraws
            // every use.
            Supplies.SetUsed(_zdo, use, !Supplies.IsUsed(_chest, _zdo, use));
            ShowUses();

            // The station boxes depend on these two uses, so only they redraw the stations.
            if (use == Use.Refill || use == Use.Pull)
            {
                ShowStations();
            }
        });
    }

    private void ShowUses()
    {
        foreach (var entry in _used)
        {
            entry.Value.enabled = Supplies.IsUsed(_chest, _zdo, entry.Key);
        }
    }

    private void ShowSort()
    {
        SortBy by = AutoSort.Get(_zdo);

        _sort.Show((int)by);
        // The direction button shows only for sort keys that AutoSort says have a direction.
        _direction.gameObject.SetActive(AutoSort.HasDirection(by));
        _direction.GetComponentInChildren<TMP_Text>(true).text = AutoSort.IsUp(_zdo) ? "Low to high" : "High to low";
    }

    private void ShowStations()
    {
        // When the refill box is shown, the pull box sits below it at -212; otherwise it takes the
        // refill box's place at StationsTop.
        bool refillsShown = _refills.Show(_chest, _zdo, StationsTop);

        _pulls.Show(_chest, _zdo, refillsShown ? -212 : StationsTop);
    }

    private void ChooseSide(ChestSide side)
    {
        ChestLabel.SetSide(_zdo, side);
        ShadeSides();
    }

    /// <summary>Stands the current side's button out, and fades the rest.</summary>
    private void ShadeSides()
    {
        ChestSide current = ChestLabel.GetSide(_zdo);

        foreach (var entry in _sides)
        {
            // The current side is drawn in Jotunn's orange and every other side in Faded.
            entry.Value.color = entry.Key == current ? GUIManager.Instance.ValheimOrange : Faded;
        }
    }

    private void Describe(Node hovered)
    {
        // A hovered icon wins; when hovering ends with null, the text falls back to the stored
        // icon, or "none".
        Node shown = hovered ?? ChestLabel.GetIcon(_zdo);

        _iconText.text = "Icon: " + (shown != null ? shown.Name : "none");
    }
}
