/*
 * Shows a long list of item nodes as a scrolling grid of fixed square cells, while creating only
 * enough cells to cover the view. Show sets the list and the chosen set, sizes the scroll content
 * and calls Draw. Every scroll movement also calls Draw, which lays the pooled cells over the list
 * from the first visible row onward. Each cell tints itself for the chosen and hovered states and
 * reports clicks and hovers through the grid's OnClick and OnHover.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
    // Draws the lines it is given, as far as it must: built once with a scroll and a pool of reusable cells, and every refresh afterwards only fills the cells already made.
    internal class IconGrid : MonoBehaviour
    {
        public const float Cell = 50f;
        private const float BarWidth = 12f;

        private readonly List<IconCell> _cells = new List<IconCell>();
        private List<Node> _lines = new List<Node>();
        private ICollection<Node> _chosen = new Node[0];
        private RectTransform _content;
        private ScrollRect _scroll;
        private int _columns;

        // When set, chosen cells get an outline in this colour instead of a filled backing.
        public Color? BorderColor;
        public System.Action<Node> OnClick;
        public System.Action<Node> OnHover;

        public static IconGrid Create(Transform parent, Vector2 topLeft, float width, float height)
        {
            RectTransform box = Ui.Rect("Icons", parent, topLeft, width, height);
            IconGrid grid = box.gameObject.AddComponent<IconGrid>();
            grid._scroll = Ui.Scroller(box, width, height, BarWidth, 100f, out grid._content);
            grid._scroll.onValueChanged.AddListener(_ => grid.Draw());
            // The scroll bar's width is taken off before counting columns. For example, a width of
            // 312 gives 6 columns, and a height of 200 then makes a pool of 6 × 5 = 30 cells.
            grid._columns = Mathf.FloorToInt(((width - BarWidth)) / Cell);
            // Over-made by a row, so there is always one off the bottom to stand in when the scroll parks between two rows.
            int pool = grid._columns * (Mathf.CeilToInt(height / Cell) + 1);
            for (int i = 0; i < pool; i++)
            {
                grid._cells.Add(IconCell.Create(grid._content, grid, Cell));
            }
            return grid;
        }

        public void Show(List<Node> lines, ICollection<Node> chosen, bool toTop)
        {
            _lines = lines;
            _chosen = chosen;
            // Content height counts whole rows: 13 lines in 6 columns take 3 rows, or 150 units.
            float all = Mathf.Ceil(lines.Count / (float)_columns) * Cell;
            _content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, all);
            float reach = Mathf.Max(0f, all - _scroll.viewport.rect.height);
            // Without toTop the scroll position is kept but clamped to the new furthest reach, so
            // a shorter list does not leave the view past its end.
            _content.anchoredPosition = new Vector2(0f, toTop ? 0f : Mathf.Min(_content.anchoredPosition.y, reach));
            Draw();
        }

        private void Draw()
        {
            int first = Mathf.Max(0, Mathf.FloorToInt(_content.anchoredPosition.y / Cell)) * _columns;
            for (int i = 0; i < _cells.Count; i++)
            {
                int line = first + i;
                // Cells past the end of the list are hidden, not destroyed.
                _cells[i].gameObject.SetActive(line < _lines.Count);
                if (line < _lines.Count)
                {
                    ((RectTransform)_cells[i].transform).anchoredPosition = new Vector2((line % _columns) * Cell, -(line / _columns) * Cell);
                    _cells[i].Show(_lines[line], _chosen.Contains(_lines[line]));
                }
            }
        }
    }

    internal class IconCell : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private static readonly Color Hover = new Color(1f, 1f, 1f, 0.12f);

        private IconGrid _grid;
        private Node _line;
        private bool _chosen;
        private bool _hovered;
        private Image _back;
        private Image _icon;
        private Image _border;

        // The cell's own Image is its backing; the icon and the border are children.
        public static IconCell Create(Transform parent, IconGrid grid, float size)
        {
            RectTransform rect = Ui.Rect("Icon", parent, Vector2.zero, size, size);
            IconCell cell = rect.gameObject.AddComponent<IconCell>();
            cell._grid = grid;
            cell._back = rect.gameObject.AddComponent<Image>();
            // The icon is inset 5 units on each side and the border 1 unit.
            cell._icon = Ui.Picture(rect, new Vector2(5f, -5f), size - 10f);
            cell._icon.preserveAspect = true;
            cell._border = Ui.Picture(rect, new Vector2(1f, -1f), size - 2f, Ui.Art("frame.png"));
            return cell;
        }

        public void Show(Node line, bool chosen)
        {
            // If the pointer rests on this cell while a scroll swaps its line, the grid is told
            // about the new line, so the hover follows the content.
            bool retarget = _hovered && _line != line;
            _line = line;
            _chosen = chosen;
            _icon.sprite = line.Icon;
            Shade();
            if (retarget)
            {
                _grid.OnHover(line);
            }
        }

        public void OnPointerClick(PointerEventData click)
        {
            if (click.button == PointerEventData.InputButton.Left)
            {
                _grid.OnClick(_line);
            }
        }

        public void OnPointerEnter(PointerEventData move)
        {
            _hovered = true;
            Shade();
            _grid.OnHover(_line);
        }

        public void OnPointerExit(PointerEventData move)
        {
            _hovered = false;
            Shade();
            // Null tells the grid that nothing is hovered.
            _grid.OnHover(null);
        }

        // A cell disabled under the pointer forgets the hover here.
        private void OnDisable()
        {
            _hovered = false;
        }

        private void Shade()
        {
            bool mark = _grid.BorderColor.HasValue;
            _border.enabled = _chosen && mark;
            _border.color = _grid.BorderColor ?? Color.clear;
            Color lit = Jotunn.Managers.GUIManager.Instance.ValheimOrange;
            lit.a = 0.55f;
            // In fill mode a chosen cell shows orange at 55% opacity in place of any hover tint.
            // In outline mode only the border marks the choice, and hover still tints the backing.
            _back.color = _chosen && !mark ? lit : _hovered ? Hover : Color.clear;
        }
    }
}
