/*
 * Runs an in-game editor that sets out storage places as two trees: NOW from ItemTree.Current, and
 * AFTER rebuilt from text. Open makes the single instance once and hooks CategoryFile.Answered.
 * Every change is kept as data (_moves, _added, _order, _reset), and Build replays it onto the
 * categories text, rebuilds AFTER and redraws both sides. Update drives the two things that span
 * frames. A drag is aimed each frame by Aim and, once the button is up, handed to Reorder, PutBack
 * or Drop. The name box only raises flags, which FinishNaming reads. Apply sends _text, and
 * Answered compares the file with it to decide whether to forget the changes.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace LorsaVel.TIMS
{
  /// <summary>Where storage goes, laid out as two trees. NOW is what the
  /// world has, AFTER is what it becomes. A change is dragged across. The
  /// categories file is built from AFTER.</summary>
  internal class CategoryEditor : MonoBehaviour
  {
    private const float Width = 960f;
    private const float Height = 724f;
    private const float Margin = 24f;
    /// <summary>
    /// Gap between the NOW and AFTER columns, also used in Update as the ghost's sideways offset
    /// from the cursor.
    /// </summary>
    private const float Between = 16f;
    private const float ListTop = -124f;
    private const float ListHeight = 534f;
    private const float OpenAfter = 0.6f;   // hovering this long opens it
    /// <summary>
    /// Distance from the list's edge, in pixels, within which a drag scrolls AFTER; handed to
    /// NearEdge in Aim.
    /// </summary>
    private const float ScrollEdge = 32f;
    private const float ScrollSpeed = 500f; // pixels on the screen a second
    /// <summary>
    /// Character limit for the name box.
    /// </summary>
    private const int LongestName = 40;
    private const string NotInNames = "=/>,\t\r\n";

    private static readonly Color Faded = new(0.62f, 0.56f, 0.46f);

    /// <summary>
    /// The one editor, made on the first Open and reused afterwards; the static Hide, IsTyping and
    /// Answered reach it through here.
    /// </summary>
    private static CategoryEditor _instance;

    /// <summary>
    /// One column's state. Show rebuilds Rows from Tree each time, while Open holds the keys of
    /// folded-open places so they stay open across rebuilds.
    /// </summary>
    private class Side
    {
      public ItemTree Tree;
      public RowList List;
      public TMP_InputField Search;
      public List<RowData> Rows = new();
      public readonly HashSet<string> Open = new();
    }

    private Side _now;
    private Side _after;
    private TMP_Text _summary;

    /// <summary>Build starts from the default text instead of the
    /// categories file.</summary>
    private bool _reset;

    /// <summary>The categories file as it would be written.</summary>
    private string _text;

    /// <summary>The text handed to the server, until it has answered.</summary>
    private string _sent;

    /// <summary>What to step back to. Whichever screen opened this one.</summary>
    private Action _back;

    /// <summary>The order of the categories, where one was set here.</summary>
    private List<string> _order;

    /// <summary>Adding or renaming a category or a group. One box, and it
    /// is off until it is wanted.</summary>
    private TMP_InputField _name;

    /// <summary>
    /// The place being added or renamed; set while the name box is up, and it also makes IsTyping
    /// true.
    /// </summary>
    private Naming _naming;

    /// <summary>The name has been given. Handled in Update rather than in
    /// the box's own call.</summary>
    private bool _named;

    /// <summary>Whether what was typed is to be kept. Escape stops the box
    /// too.</summary>
    private bool _keepName;

    /// <summary>Up to this frame typing still counts as going on.</summary>
    private int _quietUntil;

    /// <summary>
    /// Floating card that follows the cursor during a drag, parented to the canvas rather than the
    /// card.
    /// </summary>
    private RectTransform _ghost;
    private Image _ghostIcon;
    private TMP_Text _ghostName;
    private TMP_Text _ghostTarget;

    /// <summary>
    /// True while either search box has focus, while naming, and through the frame after naming
    /// stops, because StopNaming sets _quietUntil to the next frame.
    /// </summary>
    public static bool IsTyping => _instance != null
      && _instance.isActiveAndEnabled && (_instance._now.Search.isFocused
        || _instance._after.Search.isFocused || _instance._naming != null
        || Time.frameCount <= _instance._quietUntil);

    /// <summary>
    /// Changes made here are not cleared by Hide, so reopening rebuilds them against the current
    /// file; only Cancel, Reset or an accepted Apply clears them.
    /// </summary>
    public static void Open(Action back)
    {
      if (_instance == null)
      {
        _instance = Create();
        // Taking the handler off before adding it keeps Answered attached once, even when a
        // destroyed instance is being made again.
        CategoryFile.Answered -= Answered;
        CategoryFile.Answered += Answered;
      }
      // Kept for Cancel and Apply, which both call it after hiding.
      _instance._back = back;
      _instance.gameObject.SetActive(true);
      _instance.Build();
    }

    /// <summary>Closed by whichever screen is taking over.</summary>
    public static void Hide()
    {
      if (_instance == null || !_instance.gameObject.activeSelf) return;
      // Stopping the drag first puts back the folds it changed; naming and search focus are ended
      // so nothing is left active while hidden.
      _instance.StopDragging();
      _instance.StopNaming();
      _instance._now.Search.DeactivateInputField();
      _instance._after.Search.DeactivateInputField();
      _instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the whole card once on a new canvas. It stays inactive until Open shows it.
    /// </summary>
    private static CategoryEditor Create()
    {
      Vector2 center = new(0.5f, 0.5f);
      var canvas = ChestScreen.CreateCanvas();
      var card = GUIManager.Instance.CreateWoodpanel(canvas, center, center, Vector2.zero,
        Width, Height, true);
      card.name = "TIMS categories";
      card.SetActive(false);

      var editor = card.AddComponent<CategoryEditor>();

      var root = Ui.Rect("Root", card.transform, Vector2.zero, Width, Height);
      var title = Ui.Label(root, new Vector2(Margin, -14f), Width - 2 * Margin - 122f, 34f, 24,
        TextAlignmentOptions.MidlineLeft);
      title.text = "Categories";
      title.color = GUIManager.Instance.ValheimOrange;
      Ui.TextButton(root, "X", new Vector2(Width - 58f, -18f), 34f, 32f, editor.Cancel);

      // Width of each column: (960 - 48 - 16) / 2 = 448.
      float wide = (Width - 2f * Margin - Between) / 2f;
      editor._now = editor.CreateSide(root, "NOW", Margin, wide);
      editor._after = editor.CreateSide(root, "AFTER", Margin + wide + Between, wide);

      // AFTER only, laid over the row being named.
      var name = editor._name = Ui.TextBox(editor._after.List.Content, Vector2.zero,
        wide - 70f, 28f, "Name");
      name.characterLimit = LongestName;
      // Returning '\0' throws the typed character away, so none of NotInNames can be entered.
      name.onValidateInput = (text, at, typed) => NotInNames.IndexOf(typed) >= 0 ? '\0' : typed;
      // Only raises flags; FinishNaming runs from Update. _keepName is false when the edit was
      // cancelled, so FinishNaming then ignores the text.
      name.onEndEdit.AddListener(_ =>
      {
        editor._named = true;
        editor._keepName = !name.wasCanceled;
      });
      name.gameObject.SetActive(false);

      // Vertical position of the bottom row of buttons; the summary sits on it and the note 21
      // pixels lower.
      const float Bottom = -666f;
      Ui.TextButton(root, "Reset", new Vector2(Margin, Bottom), 120f, 38f, editor.Reset);
      editor._summary = Ui.Label(root, new Vector2(156f, Bottom), 520f, 21f, 16,
        TextAlignmentOptions.Center);
      var note = Ui.Label(root, new Vector2(156f, Bottom - 21f), 520f, 18f, 14,
        TextAlignmentOptions.Center);
      note.text = "Categories and groups with nothing in them are not saved";
      note.color = Faded;
      Ui.TextButton(root, "Cancel", new Vector2(Width - 272f, Bottom), 120f, 38f,
        editor.Cancel);
      Ui.TextButton(root, "Apply", new Vector2(Width - 144f, Bottom), 120f, 38f,
        editor.Apply);

      // Beside the cursor instead of in the list, which clips it.
      editor._ghost = Ui.Rect("Dragged", canvas, Vector2.zero, 280f, 52f);
      editor._ghost.gameObject.AddComponent<Image>().color
        = new Color(0.11f, 0.08f, 0.08f, 0.92f);
      // Off so the ghost under the cursor does not catch the pointer and hide the row beneath it
      // from the list.
      editor._ghost.gameObject.GetComponent<Image>().raycastTarget = false;
      editor._ghostIcon = Ui.Picture(editor._ghost, new Vector2(6f, -6f), 40f);
      editor._ghostIcon.preserveAspect = true;
      editor._ghostName = Ui.Label(editor._ghost, new Vector2(52f, -3f), 222f, 24f, 16,
        TextAlignmentOptions.MidlineLeft);
      editor._ghostTarget = Ui.Label(editor._ghost, new Vector2(52f, -25f), 222f, 24f, 14,
        TextAlignmentOptions.MidlineLeft);
      editor._ghost.gameObject.SetActive(false);

      return editor;
    }

    /// <summary>
    /// Lays out one column with its heading, search box and list. A change to the search redraws
    /// that side scrolled to the top, and a drag started in the list is tagged with this side.
    /// </summary>
    private Side CreateSide(RectTransform root, string heading, float left, float wide)
    {
      var side = new Side();
      var title = Ui.Label(root, new Vector2(left, -50f), wide, 28f, 18,
        TextAlignmentOptions.Center);
      title.text = heading;
      title.color = GUIManager.Instance.ValheimOrange;

      side.Search = Ui.TextBox(root, new Vector2(left, -82f), wide, 32f, "Search items");
      side.Search.onValueChanged.AddListener(_ => Show(side, true));

      side.List = RowList.Create(root, new Vector2(left, ListTop), wide, ListHeight);
      side.List.AllowDragging(row => StartDragging(row, side));
      return side;
    }

    private void Build()
    {
      // After Reset the default text stands in for the file. Carriage returns are stripped so its
      // lines match.
      _text = _reset ? CategoryOverrides.Template.Replace("\r", "") : CategoryFile.Text;
      // Moves are replayed in the order they were made, each working on the text the previous one
      // left.
      foreach (var move in _moves) _text = Make(move, _text);

      // AFTER keeps every place NOW has, the default ones and the ones
      // added here, even where nothing lands in them.
      _now.Tree = ItemTree.Current;
      // Places are category and group pairs, with a null group for the category itself. _order,
      // when set, fixes the order of the categories.
      _after.Tree = ItemTree.With(_text, _now.Tree.Places()
        .Concat(ItemTree.With(string.Empty).Places())
        .Concat(_added.Select(place => new KeyValuePair<string, string>(place.Category,
          place.Group))).ToList(), _order);
      // Only once an order has been set here is the @order line rewritten to match AFTER.
      if (_order != null) _text = WithOrder(_text, _after.Tree.Categories);

      Show(_now, false);
      Show(_after, false);
      // Counts AFTER's lines that stand elsewhere than in NOW; for example 3 gives "3 changes not
      // applied yet".
      int moved = Lines(_after.Tree).Count(IsMoved);
      // True when NOW's categories match AFTER's non-empty ones name for name and in order, so no
      // reorder is pending.
      bool tidied = _now.Tree.Categories.Select(category => category.Name)
        .SequenceEqual(_after.Tree.Categories.Where(category => Lines(category).Any())
          .Select(category => category.Name));
      _summary.text = moved == 0 ? tidied ? "Drag from NOW to where it belongs in AFTER"
          : "New order not applied yet"
        : moved + (moved == 1 ? " change" : " changes") + " not applied yet";
    }

    /// <summary>Writes the order as one @order line, or none where the
    /// categories already fall in their usual order.</summary>
    private static string WithOrder(string text, List<Node> categories)
    {
      // Only categories with lines, or those in ItemCategory.All, are written. An added category
      // that is still empty is left out of the line.
      var named = categories.Where(category => Lines(category).Any()
        || Array.IndexOf(ItemCategory.All, category.Name) >= 0).ToList();
      var tidied = new List<Node>(named);
      // Arrange with an empty order gives the order used without any @order line, to compare
      // against.
      ItemTree.Arrange(tidied, new List<string>());
      // Any old @order line is removed first, so at most one remains. If Arrange would give A, B
      // but AFTER shows B, A, the line reads "@order = B, A".
      text = CategoryFile.Without(text, CategoryOverrides.OrderName);
      return tidied.SequenceEqual(named) ? text
        : CategoryFile.With(text, "@order = " + string.Join(", ",
          named.Select(category => category.Name).ToArray()));
    }

    /// <summary>One change as written into the categories file: the items'
    /// own lines are taken out first, and a line is added for each item the
    /// remaining rules do not already put there.</summary>
    private class Move
    {
      /// <summary>
      /// Each pair is an item key from ItemsOf and the entry it sits in, or null when it sits in
      /// none.
      /// </summary>
      public List<KeyValuePair<string, string>> Items;
      public string Category;

      /// <summary>Null puts the items in the category outside any group.</summary>
      public string Group;
      /// <summary>
      /// The target was a category's rest, outside its groups. Make then counts an item that is in
      /// any group as misplaced.
      /// </summary>
      public bool ToRest;
    }

    private readonly List<Move> _moves = new();

    /// <summary>
    /// A category when Group is null, otherwise a group within Category. Compared by reference in
    /// AddRows and FinishNaming.
    /// </summary>
    private class Place
    {
      public string Category;
      public string Group;
    }

    /// <summary>Categories and groups added here, which nothing may be in yet.</summary>
    private readonly List<Place> _added = new();

    /// <summary>
    /// IsNew adds a place; without it, an added place is renamed. IsGroup says which kind of name
    /// is being given.
    /// </summary>
    private class Naming
    {
      public Place Place;
      public bool IsGroup;
      public bool IsNew;
    }

    /// <summary>
    /// Turns one move into lines. All the items' own lines go first, so CategoryOverrides shows
    /// where the remaining rules alone would put each item. A line is written only when that
    /// differs in category, entry, or group.
    /// </summary>
    private static string Make(Move move, string text)
    {
      foreach (var item in move.Items) text = CategoryFile.Without(text, item.Key);
      var places = new CategoryOverrides(text);
      foreach (var item in move.Items)
      {
        var was = ItemTree.PlaceOf(places, item.Key);
        // With no group and no rest, any group in the category is accepted, since a drop on a
        // category only asks for the category.
        bool grouped = move.ToRest ? was.Group != null : move.Group != null
          && was.Group != move.Group;
        if (was.Category == move.Category && !grouped && was.Entry == item.Value) continue;
        // For example an item "Mod/Sword" going to Warfare, group Blades, entry null, gives
        // "Mod/Sword = Warfare / Blades".
        text = CategoryFile.With(text, item.Key + " = " + move.Category
          + (move.Group != null ? " / " + move.Group : string.Empty)
          + (item.Value != null ? " > " + item.Value : string.Empty));
      }
      return text;
    }

    /// <summary>Whether a line stands somewhere else than it does in NOW.</summary>
    private bool IsMoved(Node line)
    {
      // A line that NOW does not have at all counts as moved. Otherwise Home compares the keys of
      // the places the two lines stand in.
      var was = _now.Tree.FindLine(line.Key);
      return was == null || Home(was) != Home(line);
    }

    /// <summary>Where a line stands, past the entry it may sit in.</summary>
    private static string Home(Node line) => !line.IsLoose ? line.Parent.Key
      : line.Parent.Parent.Key;

    private static IEnumerable<Node> Lines(ItemTree tree) =>
      tree.Categories.SelectMany(Lines);

    /// <summary>
    /// A line yields itself; any other node yields every line below it, so an empty place yields
    /// none.
    /// </summary>
    private static IEnumerable<Node> Lines(Node node) =>
      node.IsLine ? new[] { node } : node.Children.SelectMany(Lines);

    private void Show(Side side, bool toTop = false)
    {
      if (side.Tree == null) return;
      // A blank search leaves found null, which AddRows and StartDragging treat as no search.
      string search = side.Search.text.Trim();
      HashSet<Node> found = null;
      if (search.Length > 0)
      {
        var lines = Lines(side.Tree).ToList();
        // Each line is searched by its name and its place's name. Find returns indices into lines,
        // turned back into nodes here.
        found = new HashSet<Node>(ItemSearch.Find(search, lines.Select(line
          => new KeyValuePair<string, string>(line.Name, PlaceName(line.Parent)))
          .ToList()).Select(index => lines[index]));
      }

      side.Rows = new List<RowData>();
      // The "New category" row, and the name box under it for a new category, appear only on AFTER
      // when no search is on.
      if (side == _after && found == null)
      {
        side.Rows.Add(PlusRow("New category", null, 0));
        if (_naming != null && _naming.IsNew && !_naming.IsGroup) side.Rows.Add(NameRow(0));
      }
      side.Tree.Categories.ForEach(category => AddRows(side, category, 0, found, search));
      side.List.Show(side.Rows, toTop);
    }

    private void AddRows(Side side, Node node, int indent, HashSet<Node> found, string search)
    {
      if (node.IsLine)
      {
        if (found == null || found.Contains(node))
        {
          // The same key looked up in AFTER decides the colour on both sides: orange where it
          // lands in AFTER, faded where it leaves in NOW.
          var over = _after.Tree?.FindLine(node.Key);
          bool moved = over != null && IsMoved(over);
          side.Rows.Add(new RowData
          {
            Node = node,
            Indent = indent,
            NoBox = true,
            Color = moved ? (side == _after ? GUIManager.Instance.ValheimOrange : Faded)
              : null as Color?,

            // Where a moved line goes, shown under NOW.
            Note = moved && side == _now ? "to " + PlaceName(over.Parent) : null
          });
        }
        return;
      }

      var lines = Lines(node).ToList();
      // While searching, a place whose own name matches still shows, but only the matching lines
      // appear under it.
      bool here = found != null && node.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
      if (found != null && !here && !lines.Any(found.Contains)) return;
      // A search forces every shown place open, so clicking a row does not fold it then.
      bool open = found != null || side.Open.Contains(node.Key);
      // Only AFTER counts lines that arrived from elsewhere. For 5 lines with 2 moved in, the note
      // reads "+2   5".
      int going = side == _after ? lines.Count(IsMoved) : 0;
      // Only places added here get an OnName, so only they can be renamed.
      var added = side == _after ? AddedAs(node) : null;
      if (added != null && _naming != null && _naming.Place == added)
      {
        // The box then stands over the name it replaces.
        side.Rows.Add(NameRow(indent));
      }
      else side.Rows.Add(new RowData
      {
        Node = node,
        Indent = indent,
        NoBox = true,
        Bold = true,
        Open = open,

        // Nothing in it, so it is not saved.
        Note = lines.Count == 0 ? "empty, not saved"
          : (going > 0 ? "+" + going + "   " : string.Empty) + lines.Count,
        OnRow = () =>
        {
          if (found == null) Fold(side, node.Key);
        },
        OnName = added == null ? null : () => StartNaming(new Naming
        {
          Place = added,
          IsGroup = added.Group != null
        })
      });
      if (!open) return;
      node.Children.ForEach(child => AddRows(side, child, indent + 1, found, search));

      // After each open top-level category on AFTER come the box for a new group in it, when one
      // is being named, and its "New group" row.
      if (side == _after && found == null && node.Parent == null)
      {
        if (_naming != null && _naming.IsNew && _naming.IsGroup
          && _naming.Place.Category == node.Name) side.Rows.Add(NameRow(indent + 1));
        side.Rows.Add(PlusRow("New group", node, indent + 1));
      }
    }

    private void Fold(Side side, string key)
    {
      // Remove fails when the key is not there, so the key is added; the place flips between open
      // and folded.
      if (!side.Open.Remove(key)) side.Open.Add(key);
      Show(side);
    }

    /// <summary>A group is named with the category it is in.</summary>
    private static string PlaceName(Node place) => place.Parent != null
      ? place.Parent.Name + " / " + place.Name : place.Name;

    /// <summary>
    /// Its Node's Parent is the category, so a drag over "New group" aims at that category. The top
    /// row has none and aims nowhere.
    /// </summary>
    private RowData PlusRow(string text, Node category, int indent) => new()
    {
      Node = new Node { Key = PlusKey, Name = text, Parent = category },
      Indent = indent,
      NoBox = true,
      Plus = true,
      OnRow = () => StartNaming(new Naming
      {
        Place = new Place { Category = category?.Name },
        IsGroup = category != null,
        IsNew = true
      })
    };

    private const string PlusKey = "+";

    /// <summary>The row the box for a new name is laid over.</summary>
    private static RowData NameRow(int indent) => new()
    {
      Node = new Node { Key = NameKey, Name = string.Empty },
      Indent = indent,
      NoBox = true
    };

    /// <summary>
    /// StartNaming finds the row to lay the name box over by this key.
    /// </summary>
    private const string NameKey = "name";

    /// <summary>What this line was added as, if it was.</summary>
    private Place AddedAs(Node node)
    {
      // A top-level node is looked up as a category, and any other as a group of its parent. Added
      // places not found return null.
      string category = node.Parent == null ? node.Name : node.Parent.Name;
      string group = node.Parent == null ? null : node.Name;
      return _added.FirstOrDefault(place => place.Category == category && place.Group == group);
    }

    private void StartNaming(Naming naming)
    {
      _naming = naming;
      _named = false;
      // Show has to run first, because the name row only appears while _naming is set.
      Show(_after);

      var row = _after.Rows.First(data => data.Node.Key == NameKey);
      _after.List.Reveal(row);
      _after.List.PlaceOver((RectTransform)_name.transform, row);
      // A rename starts from the current name; a new place starts blank.
      _name.SetTextWithoutNotify(naming.IsNew ? string.Empty
        : naming.IsGroup ? naming.Place.Group : naming.Place.Category);
      _name.gameObject.SetActive(true);
      _name.Select();
      _name.ActivateInputField();
    }

    private void StopNaming()
    {
      if (_naming == null) return;
      _naming = null;
      // IsTyping stays true through the next frame as well.
      _quietUntil = Time.frameCount + 1;
      _name.gameObject.SetActive(false);
      _named = false;

      Show(_after);
    }

    /// <summary>Adds or renames the place, called from Update once the box
    /// has been left.</summary>
    private void FinishNaming()
    {
      // Taken before StopNaming clears _naming.
      var naming = _naming;
      string name = _name.text.Trim();
      bool take = _keepName && name.Length > 0;
      StopNaming();
      if (!take) return;

      var place = naming.Place;
      // Names are compared after ItemTree.Squeeze. For a group, only the non-line children of its
      // category are checked; for a category, all categories are.
      var existing = (naming.IsGroup
        ? _after.Tree.Categories.First(category => category.Name == place.Category).Children
          .Where(child => !child.IsLine).ToList()
        : _after.Tree.Categories).FirstOrDefault(node
        => ItemTree.Squeeze(node.Name) == ItemTree.Squeeze(name));

      // Already there, however it is spelled, so point it out instead.
      if (existing != null && (naming.IsNew || AddedAs(existing) != place))
      {
        Point(existing.Key);
        return;
      }

      if (naming.IsNew)
      {
        _added.Add(naming.IsGroup ? new Place { Category = place.Category, Group = name }
          : new Place { Category = name });

        // A new category goes first.
        if (!naming.IsGroup)
        {
          // The whole current order is fixed with the new name at its head, so it is not placed by
          // the usual arrangement.
          _order = _after.Tree.Categories.Select(category => category.Name).ToList();
          _order.Insert(0, name);
        }
      }
      else Rename(place.Category, place.Group, name);

      Build();
      // Build has made the new key, so the list can scroll to and mark the place under its new
      // name.
      Point(naming.IsGroup ? ChestFilter.GroupKey(place.Category, name)
        : ChestFilter.CategoryKey(name));
    }

    /// <summary>Anything added or moved into it gets its new name too.</summary>
    private void Rename(string category, string group, string name)
    {
      // Only a category rename touches _order; a group keeps its category's position.
      int ordered = group == null && _order != null ? _order.IndexOf(category) : -1;
      if (ordered >= 0) _order[ordered] = name;
      // A category rename carries every added place and move with that category along, groups
      // included. A group rename matches category and group both.
      foreach (var place in _added
        .Where(p => p.Category == category && (group == null || p.Group == group)))
      {
        if (group == null) place.Category = name;
        else place.Group = name;
      }
      foreach (var move in _moves.Where(m => m.Category == category
        && (group == null || m.Group == group)))
      {
        if (group == null) move.Category = name;
        else move.Group = name;
      }
    }

    /// <summary>Moves the list over to a row and marks it.</summary>
    private void Point(string key)
    {
      // No-op when the row is not shown, for example inside a folded category.
      var row = _after.Rows.FirstOrDefault(data => data.Node.Key == key);
      if (row == null) return;
      _after.List.Reveal(row);
      _after.List.Mark(row);
    }

    private void StartDragging(RowData row, Side side)
    {
      // A second drag is ignored while one is under way.
      if (row == null || _dragged != null) return;

      // Dragging a category under AFTER, with no search on, reorders the
      // categories.
      bool ordering = side == _after && side.Tree.Categories.Contains(row.Node)
        && side.Search.text.Trim().Length == 0;
      // Outside reordering, whole categories and places with no lines cannot be dragged.
      if (!ordering && (row.Node.Parent == null || !Lines(row.Node).Any())) return;

      _dragged = row.Node;
      _from = side.Tree;
      _target = null;
      _over = null;
      _putBack = false;
      _ordering = ordering;
      _gap = -1;

      // Folded away while reordering, and put back afterwards.
      _wasOpen = new HashSet<string>(_after.Open);
      if (ordering)
      {
        // With every category folded, each category is one row after the "New category" row, which
        // Aim's gap arithmetic relies on.
        _after.Open.Clear();
        Show(_after);
      }
      var icon = Lines(row.Node).FirstOrDefault();
      _ghostIcon.enabled = icon != null;
      _ghostIcon.sprite = icon?.Icon;
      // A place shows its line count, for example "Tools (4)".
      _ghostName.text = row.Node.IsLine ? row.Node.Name
        : row.Node.Name + " (" + Lines(row.Node).Count() + ")";
      _ghost.SetAsLastSibling();
      _ghost.gameObject.SetActive(true);
    }

    private void StopDragging()
    {
      if (_dragged == null) return;
      _dragged = null;
      _after.List.Mark(null);
      _after.List.ShowGap(-1);
      _ghost.gameObject.SetActive(false);

      // Hovering may have opened places and reordering folds them all. The saved folds come back,
      // and AFTER is redrawn only if they differ.
      if (!_after.Open.SetEquals(_wasOpen))
      {
        _after.Open.Clear();
        _after.Open.UnionWith(_wasOpen);
        Show(_after);
      }
    }

    private void Update()
    {
      // Closes itself whenever the inventory is shut or editing is not allowed.
      if (!InventoryGui.IsVisible() || !CategoryFile.CanEdit)
      {
        Hide();
        return;
      }
      // The name box's end is handled here, outside its own callback.
      if (_naming != null && _named) FinishNaming();
      if (_dragged == null) return;

      Vector2 mouse = global::BepInEx.UnityInput.Current.mousePosition;

      var canvas = (RectTransform)_ghost.parent;
      if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, mouse, null,
        out Vector2 point))
      {
        // The local point is measured from the canvas pivot. Taking off the top-left corner
        // measures it from there, and the offset puts the ghost right of and below the cursor.
        _ghost.anchoredPosition = point - new Vector2(canvas.rect.xMin, canvas.rect.yMax)
          + new Vector2(Between, -10f);
      }
      Aim(mouse);

      if (!global::BepInEx.UnityInput.Current.GetMouseButton(0))
      {
        // Kept before StopDragging clears _dragged. _ordering, _gap and _putBack survive it and
        // are read below.
        var target = _target;
        var dragged = _dragged;
        StopDragging();
        if (_ordering) { if (_gap >= 0) Reorder(dragged, _gap); }
        else if (_putBack) PutBack(dragged);
        else if (target != null) Drop(dragged, target);
      }
    }

    /// <summary>What a drop at the cursor would do, shown beside it.</summary>
    private void Aim(Vector2 mouse)
    {
      // Near the top or bottom of AFTER the list scrolls by ScrollSpeed times the edge value.
      // Unscaled time keeps it moving while the game is paused.
      float edge = _after.List.NearEdge(mouse, ScrollEdge);
      if (edge != 0f) _after.List.ScrollBy(edge * ScrollSpeed * Time.unscaledDeltaTime);

      if (_ordering)
      {
        int gap = _after.List.GapAt(mouse);
        // GapAt counts rows, and row 0 is "New category", so row gap r becomes category gap r - 1.
        // A row gap of 3 gives 2, and gaps 0 and 1 both mean before the first category.
        _gap = gap < 0 ? -1 : Mathf.Max(0, gap - 1);
        _after.List.ShowGap(_gap < 0 ? -1 : _gap + 1);
        _ghostTarget.text = string.Empty;
        return;
      }

      // A drop counts as putting back only when the drag came from AFTER, ends over NOW's list and
      // carries at least one moved line.
      _putBack = ReferenceEquals(_from, _after.Tree) && _now.List.Covers(mouse)
        && Lines(_dragged).Any(IsMoved);

      var hovered = _after.List.At(mouse);
      // Hovering a line or a plus row aims at the place it belongs to; hovering a place aims at
      // the place itself.
      var target = hovered == null ? null
        : hovered.Node.IsLine || hovered.Plus ? hovered.Node.Parent : hovered.Node;
      _target = target;
      if (hovered?.Node.Key != _over)
      {
        _over = hovered?.Node.Key;
        _overSince = Time.unscaledTime;
      }
      else if (hovered != null && hovered.Open == false && edge == 0f
        && Time.unscaledTime - _overSince > OpenAfter) Fold(_after, hovered.Node.Key);

      _after.List.Mark(_target == null ? null
        : _after.Rows.FirstOrDefault(row => ReferenceEquals(row.Node, _target)));
      // The hint names NOW's place for the first moved line only.
      var home = _putBack ? _now.Tree.FindLine(Lines(_dragged).First(IsMoved).Key) : null;
      _ghostTarget.text = home != null ? "back to " + PlaceName(home.Parent)
        : _target == null ? string.Empty : "to " + PlaceName(_target);
    }

    /// <summary>A category moved to the gap between two. The whole order is
    /// kept and used by the next build.</summary>
    private void Reorder(Node category, int gap)
    {
      var names = _after.Tree.Categories.Select(other => other.Name).ToList();
      int from = names.IndexOf(category.Name);
      // Removing the category first shifts the later indices down. Moving A in [A, B, C, D] to gap
      // 3 gives to = 2 and [B, C, A, D]; gaps 0 and 1 leave A where it is.
      int to = gap > from ? gap - 1 : gap;
      if (from == to) return;
      names.RemoveAt(from);
      names.Insert(to, category.Name);
      _order = names;
      Build();
      Point(category.Key);
    }

    /// <summary>Whether a drop would put the dragged lines back where NOW
    /// has them.</summary>
    private bool _putBack;

    /// <summary>When the cursor came over the row it is on.</summary>
    private float _overSince;

    private void PutBack(Node dragged)
    {
      // Each moved line's items are taken out of every move, so the earlier rules stop applying to
      // them.
      foreach (var line in Lines(dragged).Where(IsMoved).ToList())
      {
        var items = _from.ItemsOf(line).ToList();
        foreach (var move in _moves) move.Items.RemoveAll(item => items.Contains(item.Key));

        // After a reset the file no longer says where NOW has them, so
        // that is said again.
        var was = _reset ? _now.Tree.FindLine(line.Key)?.Parent : null;
        // NOW's place is turned back into a move. A category or its rest becomes the category with
        // ToRest, and a group gives its category and name.
        if (was != null) _moves.Add(new Move
        {
          Items = items.Select(item => new KeyValuePair<string, string>(item,
            line.IsEntry ? line.Name : null)).ToList(),
          Category = was.Parent == null ? was.Name : was.Parent.Name,
          Group = was.Parent == null || was.IsRest ? null : was.Name,
          ToRest = was.Parent == null || was.IsRest
        });
      }
      // Moves left with no items are dropped before rebuilding.
      _moves.RemoveAll(move => move.Items.Count == 0);
      Build();
    }

    private void Drop(Node dragged, Node target)
    {
      var move = new Move
      {
        // Each line keeps the entry it is in.
        Items = Lines(dragged).SelectMany(line => _from.ItemsOf(line)
          .Select(item => new KeyValuePair<string, string>(item,
            line.IsEntry ? line.Name : null))).ToList(),
        Category = target.Parent == null ? target.Name : target.Parent.Name,
        Group = target.Parent == null || target.IsRest ? null : target.Name,
        ToRest = target.IsRest
      };

      // A category or group dropped on a category that has groups, or on
      // one of its own, becomes a group there.
      if (!dragged.IsLine && !dragged.IsRest && target.Parent == null
        && (target.Children.Any(child => !child.IsLine)
          || Array.IndexOf(ItemCategory.All, target.Name) < 0))
      {
        move.Group = dragged.Name;
      }
      // Build rewrites _text, so an unchanged text shows the move did nothing.
      string before = _text;
      _moves.Add(move);
      // Taken before Build replaces the trees, to find where this line lands afterwards.
      var line = Lines(dragged).First().Key;
      Build();

      // A drop that changes nothing is not kept.
      if (_text == before) { _moves.RemoveAt(_moves.Count - 1); return; }

      // Opens the way to where it landed.
      for (Node parent = _after.Tree.FindLine(line)?.Parent;
        parent != null; parent = parent.Parent) _after.Open.Add(parent.Key);
      Show(_after);
    }

    /// <summary>What was dragged, with the tree it came from.</summary>
    private Node _dragged;
    /// <summary>
    /// Compared by reference with AFTER's tree in Aim. PutBack and Drop read item keys from it.
    /// </summary>
    private ItemTree _from;

    /// <summary>The place a dragged line would land in.</summary>
    private Node _target;

    /// <summary>Whether a drag is reordering the categories.</summary>
    private bool _ordering;

    /// <summary>Where a reordering drag would put the category.</summary>
    private int _gap;

    /// <summary>
    /// Starts over from the default text, not the file, with every change made here gone. _reset
    /// stays set until Forget.
    /// </summary>
    private void Reset()
    {
      _moves.Clear();
      _added.Clear();
      _order = null;
      _reset = true;
      Build();
    }

    /// <summary>What was open in AFTER before a drag.</summary>
    private HashSet<string> _wasOpen;

    /// <summary>The row the cursor is hovering over, for <c>_overSince</c>.</summary>
    private string _over;

    /// <summary>
    /// Forget clears _sent too, so an answer still pending is no longer reported.
    /// </summary>
    private void Cancel()
    {
      Forget();
      Hide();
      _back();
    }

    /// <summary>Drops every change made here.</summary>
    private void Forget()
    {
      _moves.Clear();
      _added.Clear();
      _order = null;
      _reset = false;
      _sent = null;
    }

    private void Apply()
    {
      // Nothing would change, so this behaves like Cancel.
      if (_text == CategoryFile.Text) { Cancel(); return; }
      _sent = _text;
      Hide();
      // The text being replaced is passed along with the new one. Changes stay kept until Answered
      // finds the file equal to _sent.
      CategoryFile.Change(CategoryFile.Text, _text);
      _back();
    }

    /// <summary>
    /// Runs whenever CategoryFile raises Answered, shown or not.
    /// </summary>
    private static void Answered()
    {
      var editor = _instance;
      if (editor == null) return;
      if (editor._sent != null)
      {
        // Taken only if the file now reads as what was sent.
        bool took = editor._sent == CategoryFile.Text;
        editor._sent = null;
        // A refused change is kept, so it shows rebuilt against the new file for another try.
        if (took) editor.Forget();
        if (Player.m_localPlayer != null) Player.m_localPlayer.Message(
          MessageHud.MessageType.Center, took ? "Categories updated"
            : "Another admin changed the categories first. Look over yours and apply again.");
      }
      // While the editor is open, any drag and any naming are ended, and both trees are rebuilt
      // against the file as it now reads.
      if (editor.gameObject.activeSelf)
      {
        editor.StopDragging();
        editor.StopNaming();
        editor.Build();
      }
    }
  }
}
