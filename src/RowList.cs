/*
 * Draws a window's rows from a list of RowData, using a small pool of Row objects that are moved
 * about inside a content rect as tall as all the data. Show, ScrollBy and any scroll change end in
 * Draw, which finds the first index in view from the content offset and gives each pooled row the
 * data at the next indices. Row lays out its fold, plus, box, icon, name and note from left to
 * right, leaving out the parts a RowData does not ask for, and passes clicks to that RowData's
 * callbacks. RowBox takes clicks on the tick box apart from the row, and RowDrag, added by
 * AllowDragging, reports when a drag starts. The drag helpers GapAt, ShowGap, NearEdge and
 * ScrollBy count in the same row height as Draw.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LorsaVel.TIMS;

// A window's rows, scrolled when they do not all fit. Only as many rows as the view can show are
// made, and they are reused as the list scrolls, so a long list stays cheap.

internal class RowList : MonoBehaviour
{
  /// <summary>
  /// Every position in the list is an index times this height, so At, GapAt, PlaceOver, ShowGap and
  /// Draw all depend on each row being exactly this tall.
  /// </summary>
  private const float RowHeight = 28f;
  private const float BarWidth = 12f;
  /// <summary>
  /// Multiplied by RowHeight, which gives 8 × 28 = 224, and handed to Ui.Scroller.
  /// </summary>
  private const float RowsPerScroll = 8f;

  /// <summary>
  /// The pooled rows. How many there are is fixed in Create and does not depend on how much data
  /// there is.
  /// </summary>
  private readonly List<Row> _rows = new();
  /// <summary>
  /// Data index i is drawn with its top at y = -i × RowHeight inside _content.
  /// </summary>
  private List<RowData> _data = new();
  /// <summary>
  /// The one RowData whose Selected flag this list has set. Mark clears it again before it marks
  /// another.
  /// </summary>
  private RowData _marked;
  private RectTransform _gap; // drawn over the rows while something is dragged onto them
  private RectTransform _content;
  private ScrollRect _scroll;

  public static RowList Create(Transform parent, Vector2 topLeft, float width, float height)
  {
    var area = Ui.Rect("List", parent, topLeft, width, height);
    var list = area.gameObject.AddComponent<RowList>();
    list._scroll = Ui.Scroller(area, width, height, BarWidth, RowsPerScroll * RowHeight, out list._content);
    // Every change of the scroll position redraws, so the pooled rows follow the content as it
    // moves.
    list._scroll.onValueChanged.AddListener(_ => list.Draw());

    // The extra row covers a row that is cut off at each edge. A height of 200 gives ceil(200 /
    // 28) = 8, plus 1, so 9 rows.
    var visible = Mathf.CeilToInt(height / RowHeight) + 1;
    for (var i = 0; i < visible; i++)
      list._rows.Add(Row.Create(list._content, width - BarWidth, RowHeight));

    return list;
  }

  public void Show(List<RowData> data, bool toTop)
  {
    _data = data;

    // The content's height sets how far the ScrollRect can scroll.
    _content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, data.Count * RowHeight);

    // This is the largest offset at which the last row still reaches the bottom: 20 rows in a
    // 200-high view give 560 − 200 = 360. Unless the list goes back to the top, the current offset
    // is kept but pulled down to this limit, so a list that has shrunk does not show empty space.
    var topmost = Mathf.Max(0f, data.Count * RowHeight - _scroll.viewport.rect.height);
    _content.anchoredPosition = new Vector2(0f, toTop ? 0f : Mathf.Min(_content.anchoredPosition.y, topmost));

    Draw();
  }

  public Transform Content => _content;

  // Put another control, such as an editor being opened, against a row.

  public void PlaceOver(RectTransform what, RowData row)
  {
    // The same y that Draw gives the row, moved right past the fold. A row that is not in the data
    // has an index of -1 and lands one row above the first.
    what.anchoredPosition = new Vector2(22f + row.Indent * 20f, -_data.IndexOf(row) * RowHeight);
    what.SetAsLastSibling();
  }

  // Bring a row into view where it is somewhere to be clicked.

  public void Reveal(RowData row)
  {
    var top = _data.IndexOf(row) * RowHeight;
    var shown = _content.anchoredPosition.y;
    // The offset is clamped between the offset that puts the row at the bottom edge and the one
    // that puts it at the top, so a row already in view gives a distance of zero. For row 10 (top
    // 280) in a 200-high view scrolled to 0, the clamp gives 108, and the list scrolls by 108.
    ScrollBy(Mathf.Clamp(shown, top + RowHeight - _scroll.viewport.rect.height, top) - shown);
  }

  public void AllowDragging(Action<RowData> start)
  {
    // Only the rows made so far get the component. RowDrag reads the row's Data when the drag
    // starts, so the callback gets whatever the pooled row shows at that moment.
    _rows.ForEach(row => row.gameObject.AddComponent<RowDrag>().OnStart = start);
  }

  // The row, if any, beneath a point.

  public RowData At(Vector2 point)
  {
    // The viewport is tested first, so a point over content that has scrolled out of sight is over
    // no row.
    if (!RectTransformUtility.RectangleContainsScreenPoint(_scroll.viewport, point) ||
        !RectTransformUtility.ScreenPointToLocalPointInRectangle(_content, point, null, out var local))
      return null;

    // Local y in the content runs downward from 0 at the top, so it is negated. A local y of -70
    // gives 2.5, which floors to index 2.
    var index = Mathf.FloorToInt(-local.y / RowHeight);
    return index >= 0 && index < _data.Count ? _data[index] : null;
  }

  public bool Covers(Vector2 point) => RectTransformUtility.RectangleContainsScreenPoint(_scroll.viewport, point);

  // Where a dragged row would go: between two rows, not onto one. Minus one while the pointer
  // is clear of the list.

  public int GapAt(Vector2 point)
  {
    if (!Covers(point) || !RectTransformUtility.ScreenPointToLocalPointInRectangle(_content, point, null, out var local))
      return -1;

    // Rounding finds the nearest row boundary rather than the row under the point. A depth of 50
    // gives 1.79, which rounds to 2, the gap below row 1. The clamp makes a point below the last
    // row mean the end of the list.
    return Mathf.Clamp(Mathf.RoundToInt(-local.y / RowHeight), 0, _data.Count);
  }

  // A line the width of the rows where a drop would land; -1 takes it away again.

  public void ShowGap(int gap)
  {
    // The line is made on first use, as wide as the content is at that time.
    if (!_gap)
    {
      _gap = Ui.Rect("Gap", _content, Vector2.zero, _content.rect.width, 3f);
      var line = _gap.gameObject.AddComponent<Image>();
      line.color = GUIManager.Instance.ValheimOrange;
      line.raycastTarget = false;
    }

    _gap.gameObject.SetActive(gap >= 0);
    // Gap n lies on the boundary above row n, raised by 1 unit.
    _gap.anchoredPosition = new Vector2(0f, 1f - gap * RowHeight);
    // It is moved to the end because Draw never reorders siblings, so the line stays drawn over
    // the pooled rows.
    _gap.SetAsLastSibling();
  }

  // How near a point is to the bottom edge of the list, from zero at the given distance to one
  // on it; negative near the top, and zero off the viewport. Drives scrolling during a drag.

  public float NearEdge(Vector2 point, float edge)
  {
    if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_scroll.viewport, point, null, out var local) ||
        !_scroll.viewport.rect.Contains(local))
      return 0f;

    // Each term is 1 on its own edge and falls to 0 at the given distance from it; further in it
    // goes negative and the clamp removes it. With an edge of 40, a point 10 above the bottom of a
    // 200-high view gives 0.75 from the bottom and 0 from the top, which returns 0.75.
    var fromTop = 1f - (_scroll.viewport.rect.yMax - local.y) / edge;
    var fromBottom = 1f - (local.y - _scroll.viewport.rect.yMin) / edge;
    return Mathf.Clamp01(fromBottom) - Mathf.Clamp01(fromTop);
  }

  public void ScrollBy(float distance)
  {
    // The same limit as in Show, but clamped at both ends, so a scroll never goes above the first
    // row or below the last.
    var max = Mathf.Max(0f, _data.Count * RowHeight - _scroll.viewport.rect.height);
    _content.anchoredPosition = new Vector2(0f, Mathf.Clamp(_content.anchoredPosition.y + distance, 0f, max));
    Draw();
  }

  public void Mark(RowData row)
  {
    // Marking the same row again neither changes nor redraws anything.
    if (_marked == row)
      return;

    if (_marked != null)
      _marked.Selected = false;

    _marked = row;

    if (row != null)
      row.Selected = true;

    Draw();
  }

  void Draw()
  {
    // An offset of 70 gives index 2. Row 2 starts at 56, so its top part is out of view.
    var topmost = Mathf.Max(0, Mathf.FloorToInt(_content.anchoredPosition.y / RowHeight));

    for (var i = 0; i < _rows.Count; i++)
    {
      var index = topmost + i;
      // Rows the data does not reach are hidden, not destroyed, and can be used again when a
      // longer list is shown.
      _rows[i].gameObject.SetActive(index < _data.Count);

      if (index < _data.Count)
      {
        ((RectTransform)_rows[i].transform).anchoredPosition = new Vector2(0f, -index * RowHeight);
        _rows[i].Show(_data[index]);
      }
    }
  }
}

// One row of a window: a fold, a plus, a tick box, an icon, a name and a note about it.
// A click on the name or elsewhere on the row does what the row asks for.

internal class Row : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
  private static readonly Color Hover = new(1f, 1f, 1f, 0.08f);
  private static readonly Color Chosen = new(1f, 0.63f, 0.24f, 0.22f);
  private static readonly Color Red = new(0.95f, 0.32f, 0.24f);
  private static readonly Color Gold = new(0.8f, 0.58f, 0.27f);
  /// <summary>
  /// The width that the fold and the plus each take from the row.
  /// </summary>
  private const float BoxSize = 18f;

  private RowData _data;
  private bool _hovered;
  private float _width;
  private Image _back;
  private Image _icon;
  private Image _tick;
  private Image _dash;
  private RectTransform _box;
  private RectTransform _plus;
  private TMP_Text _fold;
  private TMP_Text _name;
  private TMP_Text _note;

  public RowData Data => _data;

  public static Row Create(Transform parent, float width, float height)
  {
    var rect = Ui.Rect("Row", parent, Vector2.zero, width, height);
    var row = rect.gameObject.AddComponent<Row>();
    row._width = width;
    // The background image gives the whole row a raycast target for clicks and hover. Shade sets
    // its colour.
    row._back = rect.gameObject.AddComponent<Image>();

    row._fold = Ui.Label(rect, Vector2.zero, 16f, height, 16, TextAlignmentOptions.Center);

    // The box gets a hit area of its own, so a click on it is told apart from one on the row.
    row._box = Ui.Rect("Box", rect, Vector2.zero, height, height);
    row._box.gameObject.AddComponent<Image>().color = Color.clear;
    row._box.gameObject.AddComponent<RowBox>().Row = row;

    row._tick = Ui.TickBox(row._box, height);

    row._dash = Ui.Picture(row._box, new Vector2((height - BoxSize) / 2f + 4f, -height / 2f + 1.5f), 10f, null);
    row._dash.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 3f);
    row._dash.color = GUIManager.Instance.ValheimOrange;

    // The plus that marks where something can be added.
    row._plus = Ui.Picture(rect, Vector2.zero, BoxSize, null).rectTransform;
    row._plus.GetComponent<Image>().color = Color.black;
    foreach (var vertical in new[] { false, true })
    {
      // Offsets of 3 and 8 with sizes 12 and 2 put both strokes' centres 9 across and 9 down, in
      // the middle of the 18-unit square, so they cross there.
      var stroke = Ui.Picture(row._plus, vertical ? new Vector2(8f, -3f) : new Vector2(3f, -8f), 2f, null);
      stroke.rectTransform.sizeDelta = vertical ? new Vector2(2f, 12f) : new Vector2(12f, 2f);
      stroke.color = Gold;
    }

    row._icon = Ui.Picture(rect, Vector2.zero, height - 4f, null);
    row._icon.preserveAspect = true;

    row._name = Ui.Label(rect, Vector2.zero, width, height, 16, TextAlignmentOptions.Left);
    row._note = Ui.Label(rect, Vector2.zero, width, height, 14, TextAlignmentOptions.Right);
    row._note.color = new Color(0.72f, 0.65f, 0.52f);

    return row;
  }

  public void Show(RowData data)
  {
    _data = data;

    // x moves along the row. Each part that is shown is placed at x and then moves it on, so
    // hidden parts leave no gap. With indent 1, x starts at 24, reaches 42 after a fold, then 72
    // after the 28-wide box in a 28-high row.
    var x = 4f + data.Indent * 20f;

    // A null Open means the row has nothing to fold, so there is no fold sign.
    _fold.gameObject.SetActive(data.Open != null);

    if (data.Open != null)
    {
      _fold.text = data.Open.Value ? "-" : "+";
      _fold.rectTransform.anchoredPosition = new Vector2(x, 0f);
      x += BoxSize;
    }

    _plus.gameObject.SetActive(data.Plus);

    if (data.Plus)
    {
      _plus.anchoredPosition = new Vector2(x, -5f);
      x += BoxSize + 8f;
    }

    _box.gameObject.SetActive(!data.NoBox);

    if (!data.NoBox)
    {
      _box.anchoredPosition = new Vector2(x, 0f);
      x += _box.rect.width + 2f;
    }

    // When every one of Node.Total is on, the box shows a tick; when only some are on, it shows a
    // dash. When none are on, or Total is 0, it shows neither.
    _tick.enabled = data.Node.On > 0 && data.Node.On == data.Node.Total;
    _dash.enabled = data.Node.On > 0 && data.Node.On < data.Node.Total;

    _icon.gameObject.SetActive(data.Node.Icon != null);

    if (data.Node.Icon != null)
    {
      _icon.sprite = data.Node.Icon;
      _icon.rectTransform.anchoredPosition = new Vector2(x, -2f);
      x += _icon.rectTransform.rect.width + 6f;
    }

    _note.text = data.Note ?? string.Empty;
    // The note takes its text's width plus 2, but no more than 45% of the row. A row with no note
    // gives the note no width.
    var noteWidth = data.Note == null ? 0f : Mathf.Min(_note.GetPreferredValues(data.Note).x + 2f, _width * 0.45f);
    // The note's left edge, which is never left of where the name starts.
    var gap = Mathf.Max(x, _width - noteWidth);
    _note.rectTransform.anchoredPosition = new Vector2(_width - noteWidth - 6f, 0f);
    _note.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, noteWidth);

    _tick.color = data.Red ? Red : GUIManager.Instance.ValheimOrange;

    _name.rectTransform.anchoredPosition = new Vector2(x, 0f);
    // The name gets the space between x and the note, less 12, and never less than 0. A 300-wide
    // row with a 60-wide note and x at 72 gives the name 240 − 72 − 12 = 156.
    _name.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(0f, gap - x - 12f));
    // Red comes first, then gold for a plus row, then the row's own colour, then beige.
    _name.color = data.Red ? Red : data.Plus ? Gold : data.Color ?? GUIManager.Instance.ValheimBeige;
    _name.text = data.Node.Name;
    _name.fontStyle = data.Bold ? FontStyles.Bold : FontStyles.Normal;

    Shade();
  }

  // A click on the box.
  public void ClickBox() => _data?.OnBox?.Invoke();

  public void OnPointerClick(PointerEventData click)
  {
    if (click.button != PointerEventData.InputButton.Left || _data == null)
      return;

    // Only clicks on the drawn text count as on the name. A click on the blank part of the label
    // past the text's width counts as on the row.
    var onName = _data.OnName != null &&
      RectTransformUtility.ScreenPointToLocalPointInRectangle(_name.rectTransform, click.position, null, out var local) &&
      local.x >= 0f && local.x <= _name.GetPreferredValues(_name.text).x;

    if (onName)
      _data.OnName();
    else
      _data.OnRow?.Invoke();
  }

  public void OnPointerEnter(PointerEventData move)
  {
    _hovered = true;
    Shade();
  }

  public void OnPointerExit(PointerEventData move)
  {
    _hovered = false;
    Shade();
  }

  /// <summary>
  /// Clears the hover so that a pooled row shown again later, possibly for other data, does not
  /// start out highlighted.
  /// </summary>
  void OnDisable() => _hovered = false;

  void Shade()
  {
    // Selection is drawn over hover.
    _back.color = _data != null && _data.Selected ? Chosen : _hovered ? Hover : Color.clear;
  }
}

// Tells the list's owner when a row starts being dragged with the left button. A drag only
// begins on an object that also handles the drag itself.

internal class RowDrag : MonoBehaviour, IBeginDragHandler, IDragHandler
{
  public Action<RowData> OnStart;

  public void OnBeginDrag(PointerEventData drag)
  {
    if (drag.button == PointerEventData.InputButton.Left)
      OnStart(GetComponent<Row>().Data);
  }

  public void OnDrag(PointerEventData drag) { }
}

/// <summary>
/// Placed on the box's hit area. A click on the box is handled here and goes to Row.ClickBox, so it
/// does not reach the row's own click handler.
/// </summary>
internal class RowBox : MonoBehaviour, IPointerClickHandler
{
  public Row Row;

  public void OnPointerClick(PointerEventData click)
  {
    if (click.button == PointerEventData.InputButton.Left)
      Row.ClickBox();
  }
}
