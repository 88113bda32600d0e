/*
 * Builds and drives one panel for choosing what a chest accepts, or which items the player leaves
 * behind. Toggle opens it for a chest ZDO or, with null, for the player's LeftBehind filter. Open
 * loads the filter, and Refresh rebuilds both row lists from ItemTree.Current after recounting
 * ticks. Each tick, Clear or Clear All writes the filter back through Save and refreshes, so Apply
 * only closes. The accepts page shares the panel with the chest and bag settings pages, and
 * opening one hides the others. Update closes the panel when its chest or the inventory screen
 * goes away, and refreshes when the category file changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
  //A woodpanel choosing what a chest accepts, or, for the player's own inventory, what not to
  //pick up
  internal class ChestScreen : MonoBehaviour
  {
    /// <summary>
    /// Panel size and edge margin; the close button, gear, lists and bottom buttons are all placed
    /// from these.
    /// </summary>
    const float Width = 760f, Height = 724f, Margin = 24f;
    const float CategoryWidth = 250f;
    /// <summary>
    /// Bottom buttons go 8 below the lists, at -124 - 534 - 8 = -666; being 38 tall, they end at
    /// -704, 20 above the panel's 724 height.
    /// </summary>
    const float ListTop = -124f, ListHeight = 534f;
    /// <summary>
    /// One panel, built on first use and reused for every chest.
    /// </summary>
    static ChestScreen _instance;

    Container _chest;        //Null when editing the player's inventory
    ZDO _zdo;
    ChestFilter _filter;
    Node _category;
    string _sorting;
    readonly HashSet<string> _unfolded = new HashSet<string>();
    List<Node> _shown = new List<Node>(); //The items that a clear applies to
    /// <summary>
    /// Keys from LeftBehind.Deleted, drawn red; always empty for a chest.
    /// </summary>
    HashSet<string> _deleted = new HashSet<string>();
    TMP_Text _title, _summary;
    TMP_InputField _search;
    RowList _categories, _items;
    RectTransform _accepts, _gear;
    GameObject _wrench;
    BagSettings _bag;
    ChestSettings _settings;

    /// <summary>
    /// True while the search box or a settings field has focus.
    /// </summary>
    public static bool IsTyping => _instance != null && _instance.isActiveAndEnabled && (_instance._search.isFocused || _instance._settings.IsTyping);
    public static void ToggleOwn() => Toggle(null, null);

    public static void Toggle(Container chest, ZDO zdo)
    {
      // Toggling the open ZDO again closes the panel; two null ZDOs compare equal, so the player's
      // own panel toggles closed too. Any other ZDO reopens the panel for that chest.
      if (_instance != null && _instance.gameObject.activeSelf && _instance._zdo == zdo) { _instance.Close(); return; }
      if (_instance == null) _instance = Create();
      _instance.Open(chest, zdo);
    }

    static ChestScreen Create()
    {
      Transform canvas = CreateCanvas();
      GameObject go = GUIManager.Instance.CreateWoodpanel(canvas, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, Width, Height, true);
      go.name = "TIMS chest screen";
      // Stays hidden until Open activates it.
      go.SetActive(false);
      ChestScreen screen = go.AddComponent<ChestScreen>();

      RectTransform root = Ui.Rect("Root", go.transform, Vector2.zero, Width, Height);
      screen._title = Ui.Label(root, new Vector2(Margin, -14f), Width - 2f * Margin - 122f, 34f, 24, TextAlignmentOptions.Left);
      screen._title.color = GUIManager.Instance.ValheimOrange;
      Ui.TextButton(root, "X", new Vector2(Width - Margin - 34f, -18f), 34f, 32f, screen.Close);

      //The page that the settings replace
      RectTransform box = screen._accepts = Ui.Rect("Accepts", root, Vector2.zero, Width, Height);
      //The gear, moved left of the wrench once there are categories to edit
      Button gear = Ui.TextButton(box, string.Empty, new Vector2(Width - Margin - 76f, -18f), 34f, 32f, screen.OpenSettings);
      Ui.Picture(gear.transform, new Vector2(7f, -6f), 20f, Ui.Art("gear.png")).color = GUIManager.Instance.ValheimOrange;
      screen._gear = (RectTransform)gear.transform;
      // Shares the gear's spot; OpenAccepts moves the gear 42 left whenever the wrench shows.
      Button wrench = Ui.TextButton(box, string.Empty, new Vector2(Width - Margin - 76f, -18f), 34f, 32f, screen.OpenCategories);
      Ui.Picture(wrench.transform, new Vector2(7f, -6f), 20f, Ui.Art("wrench.png")).color = GUIManager.Instance.ValheimOrange;
      screen._wrench = wrench.gameObject;
      screen._summary = Ui.Label(box, new Vector2(Margin, -50f), Width - 2f * Margin, Margin, 16, TextAlignmentOptions.Left);
      screen._search = Ui.TextBox(box, new Vector2(Margin, -82f), Width - 2f * Margin, 32f, "Search items");
      // Every keystroke rebuilds the lists and scrolls them to the top.
      screen._search.onValueChanged.AddListener(_ => screen.Refresh(true));

      // The item list starts 36 right of the 250-wide category list, at 286, and is 760 - 286 - 24
      // = 450 wide.
      float left = CategoryWidth + 36f, right = Width - left - Margin;
      screen._categories = RowList.Create(box, new Vector2(Margin, ListTop), CategoryWidth, ListHeight);
      screen._items = RowList.Create(box, new Vector2(left, ListTop), right, ListHeight);

      float buttons = ListTop - ListHeight - 8f;
      Ui.TextButton(box, "Clear All", new Vector2(Margin, buttons), 120f, 38f, screen.ClearAll);
      Ui.TextButton(box, "Clear", new Vector2(Margin + 128f, buttons), 120f, 38f, screen.Clear);
      Ui.TextButton(box, "Apply", new Vector2(Width - Margin - 120f, buttons), 120f, 38f, screen.Close);

      screen._settings = ChestSettings.Create(root, Width, Height, Margin);
      // Both settings pages cover the panel and reuse the bottom-row positions for Back and Apply.
      Ui.TextButton(screen._settings.Page, "Back", new Vector2(Margin, buttons), 120f, 38f, screen.OpenAccepts);
      Ui.TextButton(screen._settings.Page, "Apply", new Vector2(Width - Margin - 120f, buttons), 120f, 38f, screen.Close);
      screen._bag = BagSettings.Create(root, Width, Height, Margin);
      // Back from the bag page also refreshes, which re-reads the deleted keys.
      Ui.TextButton(screen._bag.transform, "Back", new Vector2(Margin, buttons), 120f, 38f, () => { screen.OpenAccepts(); screen.Refresh(false); });
      Ui.TextButton(screen._bag.transform, "Apply", new Vector2(Width - Margin - 120f, buttons), 120f, 38f, screen.Close);
      return screen;
    }

    //Drawn above the game's own GUI
    public static Transform CreateCanvas()
    {
      // The root canvas above the inventory's player grid, whose layer, order and scale the new
      // canvas copies.
      Canvas root = InventoryGui.instance.m_player.GetComponentInParent<Canvas>().rootCanvas;
      GameObject canvasObject = new GameObject("TIMS canvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster)) { layer = root.gameObject.layer };
      Canvas canvas = canvasObject.GetComponent<Canvas>();
      canvas.renderMode = RenderMode.ScreenSpaceOverlay;
      // One above the game's root sorting order, so this canvas draws on top.
      canvas.sortingOrder = root.sortingOrder + 1;
      // TextMeshPro text uses these extra shader channels.
      canvas.additionalShaderChannels = AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.Normal | AdditionalCanvasShaderChannels.Tangent;

      //The same scaling as the rest of the GUI
      CanvasScaler scaler = canvasObject.GetComponent<CanvasScaler>();
      CanvasScaler parentScaler = root.GetComponent<CanvasScaler>();
      scaler.scaleFactor = root.scaleFactor;
      scaler.referencePixelsPerUnit = parentScaler != null ? parentScaler.referencePixelsPerUnit : 50f;

      canvasObject.AddComponent<GuiScaler>();
      return canvasObject.transform;
    }

    void Open(Container chest, ZDO zdo)
    {
      //The category editor does not stack on top of this screen
      CategoryEditor.Hide();
      _chest = chest;
      _zdo = zdo;
      // A null ZDO means the player's own filter.
      _filter = zdo != null ? ChestFilter.Load(zdo) : LeftBehind.Load(Player.m_localPlayer);
      _search.SetTextWithoutNotify(string.Empty);
      _unfolded.Clear();
      List<Node> tree = ItemTree.Current.Categories;
      // Counts have to be fresh before choosing the first category that has ticks.
      tree.ForEach(_filter.Count);
      // Falls back to the first category when none has a tick.
      _category = tree.FirstOrDefault(category => category.On > 0) ?? tree[0];
      gameObject.SetActive(true);
      // Resets the category list's scroll to the top, which Refresh never does for it.
      _categories.Show(new List<RowData>(), true);
      OpenAccepts();
      Refresh(true);
    }

    void OpenAccepts()
    {
      _settings.Close();
      _bag.Close();
      _accepts.gameObject.SetActive(true);
      //The gear moves aside for the wrench when the categories can be edited
      bool editing = CategoryFile.CanEdit;
      _wrench.SetActive(editing);
      // 118 puts the gear 42 left of the wrench, which sits at 76.
      _gear.anchoredPosition = new Vector2(Width - Margin - (editing ? 118f : 76f), -18f);
      // Localize turns an unnamed chest's m_name token into text.
      _title.text = _zdo != null ? Localization.instance.Localize(ChestLabel.NameOf(_chest)) + " accepts" : "What not to pick up";
    }

    void OpenCategories()
    {
      Container chest = _chest;
      ZDO zdo = _zdo;
      // Closes first; the callback given to the editor toggles, and so reopens, this panel for the
      // same chest.
      Close();
      CategoryEditor.Open(() => Toggle(chest, zdo));
    }

    void OpenSettings()
    {
      // Drops search focus, so IsTyping stops counting it.
      _search.DeactivateInputField();
      _accepts.gameObject.SetActive(false);
      // The player's own panel gets the bag page instead of chest settings.
      if (_zdo == null) { _title.text = "Inventory Settings"; _bag.Open(); return; }
      _title.text = "Chest Settings";
      _settings.Open(_chest, _zdo);
    }

    void Close()
    {
      _search.DeactivateInputField();
      _settings.Close();
      _bag.Close();
      gameObject.SetActive(false);
    }

    void Update()
    {
      //Closes when the chest goes away, when someone else takes it over, or when the inventory closes
      if ((_zdo != null
        ? _chest == null || Gear.OpenChest != _chest || !_zdo.IsOwner()
        : Player.m_localPlayer == null) || !InventoryGui.IsVisible()) { Close(); return; }
      // Any change to the category file's text rebuilds the lists.
      if (_sorting != CategoryFile.Text) Refresh(false);
    }

    void Save()
    {
      // Written on every change, not on Apply.
      if (_zdo != null) _filter.Save(_zdo);
      else if (Player.m_localPlayer != null) LeftBehind.Save(Player.m_localPlayer, _filter);
    }

    /// <summary>
    /// Choosing a category clears the search and scrolls to the top.
    /// </summary>
    void Choose(Node category) { _category = category; _search.SetTextWithoutNotify(string.Empty); Refresh(true); }

    void Tick(Node node)
    {
      //The numbers shown are recounted, so a change made elsewhere is not mistaken for one made here
      _filter.Count(node);
      // Passes true unless every item under the node is already ticked, so a group at 2/5 is
      // turned on and one at 5/5 off.
      _filter.Set(node, node.On < node.Total);
      Save();
      Refresh(false);
    }

    void TickCategory(Node category)
    {
      //A newly chosen category, or a search that is thrown away, shows its list from the top
      bool keep = _category != category || _search.text.Length > 0;
      _category = category;
      _search.SetTextWithoutNotify(string.Empty);
      _filter.Count(category);
      _filter.Set(category, category.On < category.Total);
      Save();
      Refresh(keep);
    }

    void Clear()
    {
      // Each node in _shown is set false: the chosen category, or each search hit.
      foreach (Node node in _shown) _filter.Set(node, false);
      Save();
      Refresh(false);
    }
    void ClearAll() { _filter.ClearAll(); Save(); Refresh(false); }

    void Fold(Node group)
    {
      // Remove returns false for a folded group, which is then unfolded.
      if (!_unfolded.Remove(group.Key)) _unfolded.Add(group.Key);
      Refresh(false);
    }

    void Refresh(bool toTop)
    {
      List<Node> tree = ItemTree.Current.Categories;
      tree.ForEach(_filter.Count);
      //The file is re-read whenever it changes, including while this is open, and stale Nodes
      //would claim to be part of a tree that is gone
      _sorting = CategoryFile.Text;
      // The old category is found by Key in the new tree; when its key is gone, the first category
      // is used.
      _category = tree.FirstOrDefault(category => category.Key == _category.Key) ?? tree[0];
      // Re-read on each refresh.
      _deleted = _zdo == null && Player.m_localPlayer != null ? LeftBehind.Deleted(Player.m_localPlayer) : new HashSet<string>();
      string find = _search.text.Trim();
      bool searching = find.Length > 0;

      // Category rows show "On/Total" when something is ticked, else only Total, for example
      // "3/12" or "12". None is selected while searching.
      _categories.Show(tree.Select(category =>
        new RowData
        {
          Node = category,
          Note = category.On > 0 ? $"{category.On}/{category.Total}" : category.Total.ToString(),
          Selected = category == _category && !searching,
          OnRow = () => Choose(category), OnBox = () => TickCategory(category)
        }).ToList(), false);

      List<RowData> rows = new List<RowData>();
      if (searching)
      {
        //Every item of the tree, found and ordered by the search, each shown with where it sits
        List<Node> lines = new List<Node>();
        tree.ForEach(category => Collect(category, lines));
        // ItemSearch gets name and location pairs and returns indexes into lines, in its own
        // order.
        _shown = ItemSearch.Find(find, lines.Select(line => new KeyValuePair<string, string>(line.Name, Where(line))).ToList())
          .Select(index => lines[index]).ToList();
        foreach (Node line in _shown) rows.Add(LineRow(line, 0, Where(line)));
      }
      else
      {
        //The whole category at once, so that the clear catches a folded-away line too. Only
        //groups fold
        _shown = new List<Node> { _category };
        // Lines directly under the category sit at indent 0. Clicking a group row folds or unfolds
        // it, its box ticks it, and its lines follow at indent 2 while unfolded.
        foreach (Node child in _category.Children)
          if (child.IsLine) rows.Add(LineRow(child, 0, null));
          else
          {
            bool open = _unfolded.Contains(child.Key);
            rows.Add(new RowData
            {
              Node = child, Bold = true, Open = open,
              Note = child.On > 0 ? $"{child.On}/{child.Total}" : child.Total.ToString(),
              OnRow = () => Fold(child), OnBox = () => Tick(child)
            });
            if (open) rows.AddRange(child.Children.Select(line => LineRow(line, 2, null)));
          }
      }
      // Only the item list takes toTop.
      _items.Show(rows, toTop);

      // When Summary gives null, the text says what an empty filter does.
      _summary.text = _filter.Summary(tree, 5) ?? (_zdo != null ? "Nothing ticked: accepts everything" : "Nothing ticked: picks up everything");
    }

    /// <summary>
    /// Row and box both tick a line; search hits pass their location as the note.
    /// </summary>
    RowData LineRow(Node line, int indent, string note) =>
      new RowData { Node = line, Indent = indent, Note = note, Red = _deleted.Contains(line.Key), OnRow = () => Tick(line), OnBox = () => Tick(line) };

    //Every item a tree holds, lines of groups and groups of categories included
    static void Collect(Node node, List<Node> lines)
    {
      if (node.IsLine) lines.Add(node);
      else node.Children.ForEach(child => Collect(child, lines));
    }

    /// <summary>
    /// A line whose parent has no parent shows that parent's name; a deeper line shows "grandparent
    /// / parent".
    /// </summary>
    static string Where(Node line) => line.Parent.Parent == null ? line.Parent.Name : line.Parent.Parent.Name + " / " + line.Parent.Name;
  }
}
