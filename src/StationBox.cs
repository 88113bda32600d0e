/*
 * Shows the crafting stations a chest may serve for one use as clickable icons, with a title line
 * listing the choice. Create builds the title, an orange reminder, the icon grid and a label for
 * when nothing is offered, all under one rect. Show must run first, because it stores the chest's
 * ZDO and the offered stations that Choose and Describe read. A click goes to Choose, which flips
 * the station's key in the ZDO's stored choice and redraws. Hovering goes to Describe.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace LorsaVel.TIMS {

    // A box of the crafting stations a chest can serve for one use: clicking a
    // station's icon toggles it in the chest's choice.
    internal class StationBox {

        public const float Height = 140f;
        // The width of the reminder at the right end of the title line
        private const float ReminderWidth = 340f;

        private Use _use;
        private string _label;
        private RectTransform _part;
        private TMP_Text _text;
        private TMP_Text _none;
        private TMP_Text _reminder;
        private float _width;
        private IconGrid _icons;
        private ZDO _zdo;
        /// <summary>
        /// Starts empty, so Chosen finds nothing before the first Show.
        /// </summary>
        private System.Collections.Generic.List<Node> _stations = new System.Collections.Generic.List<Node>();

        public static StationBox Create(Transform parent, Use use, string label, string none, float left, float width) {
            var box = new StationBox { _use = use, _label = label, _width = width,
                _part = Ui.Rect(use + " stations", parent, Vector2.zero, left + width, Height) };
            box._text = Ui.Label(box._part, new Vector2(left, 0), width, 28, 18, TextAlignmentOptions.MidlineLeft);
            // Placed so its right edge meets the title's: with left 10 and width 600 it starts at
            // x 270.
            box._reminder = Ui.Label(box._part, new Vector2(left + width - ReminderWidth, 0), ReminderWidth, 28, 16, TextAlignmentOptions.MidlineRight);
            box._reminder.color = GUIManager.Instance.ValheimOrange;
            box._reminder.text = "Set a chest to Auto Pull the cooked food";
            box._icons = IconGrid.Create(box._part, new Vector2(left, -32), width, 100);
            // The icon grid calls back into this box for clicks and hovers.
            box._icons.OnClick = box.Choose;
            box._icons.OnHover = box.Describe;
            // This label sits over the icon area and is switched on only when no station is
            // offered.
            box._none = Ui.Label(box._part, new Vector2(left, -68), width, 28, 16, TextAlignmentOptions.Center);
            box._none.text = none;
            return box;
        }

        // The box at the given top when the chest has the use, or off when it
        // has not.
        public bool Show(Container chest, ZDO zdo, float top) {
            _zdo = zdo;
            bool on = Supplies.IsUsed(chest, zdo, _use);
            _part.gameObject.SetActive(on);
            if (on) {
                _part.anchoredPosition = new Vector2(0, top);
                // The offered stations are reloaded on every Show, as they depend on this chest
                // and use.
                _stations = Stations.ChoicesFor(chest, zdo, _use);
                _none.gameObject.SetActive(_stations.Count == 0);
                _icons.Show(_stations, Chosen(), true);
                // Resets the title to the chosen stations, since nothing is pointed at yet.
                Describe(null);
            }
            return on;
        }

        private System.Collections.Generic.List<Node> Chosen() {
            var chosen = Stations.Chosen(_zdo, _use);
            // Keeps only stored keys that match a station offered now, in the offered order.
            return _stations.Where(station => chosen.Contains(station.Key)).ToList();
        }

        private void Choose(Node station) {
            // Passes true, which adds the station, when its key is not yet chosen, and false
            // otherwise, so each click toggles it.
            Stations.Choose(_zdo, _use, station.Key, !Stations.Chosen(_zdo, _use).Contains(station.Key));
            _icons.Show(_stations, Chosen(), false);
            Describe(null);
        }

        // The pointed station's name, or else the chosen ones: up to three by
        // name, then how many more.
        private void Describe(Node hovered) {
            // The reminder is shown only for Refill, and only when at least one chosen station
            // cooks.
            bool reminder = _use == Use.Refill && Chosen().Any(station => Stations.Cooks(station.Key, _zdo));
            _reminder.gameObject.SetActive(reminder);
            // The title narrows to leave room for the reminder plus an 8 unit gap: a width of 600
            // leaves 252.
            _text.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, reminder ? _width - ReminderWidth - 8 : _width);
            var shown = hovered != null ? new System.Collections.Generic.List<Node> { hovered } : Chosen();
            // With five stations chosen, A to E, this reads "label: A, B, C and 2 more"; a hovered
            // station is shown alone.
            _text.text = _label + ": " + (shown.Count == 0 ? "nothing chosen" : string.Join(", ", shown.Select(station => station.Name).Take(3).ToArray()) + (shown.Count > 3 ? " and " + (shown.Count - 3) + " more" : string.Empty));
        }
    }

}
