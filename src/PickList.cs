/*
 * Builds a drop-down control made of a text button that shows the current choice, a clear
 * full-page blocker, and a framed column of one row per option. Pressing the box calls Open, which
 * colours the rows and raises the blocker to the top. Pressing a row runs Choose, which updates
 * the box, closes the list and hands the index to OnChoose, while pressing anywhere else on the
 * blocker only closes the list. Show sets the displayed choice without raising OnChoose, so
 * callers use it to load a saved value.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
    /// <summary>
    ///     A box on a panel that opens a list of choices when it is pressed.
    /// </summary>
    class PickList
    {
        const float RowHeight = 30f;
        static readonly Color Back = new Color(0.11f, 0.08f, 0.08f, 1f);

        /// <summary>
        /// One label per option, in option order, so a row's index matches its option index.
        /// </summary>
        readonly List<TMP_Text> _rows = new List<TMP_Text>();
        string[] _options;
        TMP_Text _text;
        RectTransform _open;
        string _arrow;
        /// <summary>
        /// Index of the displayed option, which Show keeps within the bounds of _options.
        /// </summary>
        int _chosen;

        /// <summary>
        /// Set by the caller after Create, because Choose invokes it without checking it first.
        /// </summary>
        public Action<int> OnChoose;

        public static PickList Create(RectTransform page, string[] options,
            Vector2 topLeft, float width, float height)
        {
            PickList list = new PickList { _options = options };
            Button button = Ui.TextButton(page, string.Empty, topLeft, width, height, list.Open);
            list._text = button.GetComponentInChildren<TMP_Text>(true);
            // The arrow is added only when the font has the glyph, and otherwise the text is left
            // bare.
            list._arrow = list._text.font.HasCharacter('▼', true, false) ? "  ▼" : string.Empty;

            // A blocker over the whole page sits between the panel's other
            // controls and its list, so pressing outside the list closes it
            // instead of changing the setting behind it.
            list._open = Ui.Rect("Choices", page, Vector2.zero, page.sizeDelta.x, page.sizeDelta.y);
            list._open.gameObject.AddComponent<Image>().color = Color.clear;
            list._open.gameObject.AddComponent<Button>().onClick.AddListener(list.Close);

            // Each row is 30 high, plus 4 of padding at the top and 4 at the bottom, so three
            // options give 3 * 30 + 8 = 98.
            float listed = options.Length * RowHeight + 8f;
            // The frame is offset upward by its own height plus 2: with three options it moves 100
            // up from the box's corner.
            RectTransform frame = Ui.Rect("List", list._open,
                topLeft + new Vector2(0f, listed + 2f), width, listed);
            frame.gameObject.AddComponent<Image>().color = new Color(0.55f, 0.43f, 0.27f);
            Ui.Rect("Back", frame, new Vector2(1f, -1f), width - 2f, listed - 2f).gameObject.AddComponent<Image>().color = Back;

            for (int i = 0; i < options.Length; i++)
            {
                // A copy for each pass of the loop: a lambda that captured i itself would see its
                // final value, options.Length, and every row would choose past the end.
                int index = i;
                RectTransform row = Ui.Rect(options[i], frame,
                    new Vector2(4f, -4f - i * RowHeight), width - 8f, RowHeight);
                Image image = row.gameObject.AddComponent<Image>();
                Button pick = row.gameObject.AddComponent<Button>();
                pick.targetGraphic = image;

                // Rows stay clear until they are hovered or pressed.
                ColorBlock colors = pick.colors;
                Color unselected = Color.clear;
                colors.selectedColor = colors.normalColor = unselected;
                Color activated = new Color(1f, 1f, 1f, 0.12f);
                colors.pressedColor = colors.highlightedColor = activated;
                pick.colors = colors;
                pick.onClick.AddListener(() => list.Choose(index));

                // The label is 24 narrower than its row, which leaves 8 on the left and 16 on the
                // right.
                TMP_Text label = Ui.Label(row, new Vector2(8f, 0f), width - 24f, RowHeight, 18, TextAlignmentOptions.MidlineLeft);
                label.text = options[i];
                list._rows.Add(label);
            }
            // The list starts hidden, so the page opens with only the box showing.
            list.Close();
            return list;
        }

        public void Show(int chosen)
        {
            // An index out of range falls back to the first option: Show(5) with three options
            // shows option 0.
            _chosen = chosen >= 0 && chosen < _options.Length ? chosen : 0;
            _text.text = _options[_chosen] + _arrow;
        }

        public void Close()
        {
            _open.gameObject.SetActive(false);
        }

        void Open()
        {
            for (int i = 0; i < _rows.Count; i++)
                _rows[i].color = i == _chosen ? GUIManager.Instance.ValheimOrange : GUIManager.Instance.ValheimBeige;

            // The lists of the controls below this one are built earlier, so
            // without this one would be drawn behind them wherever it came
            // down over one.
            _open.SetAsLastSibling();
            _open.gameObject.SetActive(true);
        }

        void Choose(int index)
        {
            // Show runs before OnChoose, so the box already shows the new option when the callback
            // runs.
            Show(index);
            Close();
            OnChoose(index);
        }
    }
}
