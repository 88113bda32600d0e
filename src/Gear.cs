/*
 * Adds a square gear button beside the inventory screen's stack-all button and keeps it in step
 * with the open container. Create must run first: it clones the button and records the title's
 * font size. Refresh then shows the gear only for an owned, player-built chest that the wards
 * allow, applies any custom title, and shrinks the title so it ends before the gear. Clicking
 * hands the open chest to ChestRules.Save and toggles the rules screen with the ZDO it returns.
 */
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
    internal static class Gear
    {
        /// <summary>
        /// Reads the inventory screen's private current-container field through a Harmony field
        /// reference, and is null when no inventory screen exists.
        /// </summary>
        public static Container OpenChest => InventoryGui.instance != null ? CurrentContainer(InventoryGui.instance) : null;

        private const float Gap = 8f;
        private static readonly AccessTools.FieldRef<InventoryGui, Container> CurrentContainer =
            AccessTools.FieldRefAccess<InventoryGui, Container>("m_currentContainer");

        private static Button _button;
        private static float _nameSize;
        /// <summary>
        /// Holds the last title text FitName sized and whether the gear stood beside it, so a refit
        /// happens only when either changes.
        /// </summary>
        private static string _fitted;
        private static bool _fittedBesideGear;

        public static void Create(InventoryGui gui)
        {
            _nameSize = gui.m_containerName.fontSize;
            _fitted = null;
            _button = Make(gui.m_stackAllButton, gui.m_stackAllButton.transform.parent, "TIMS gear");
            _button.onClick.AddListener(Click);
        }

        /// <summary>A vanilla button kept only for its frame: every handler that would have been copied with its script is shed.</summary>
        public static Button Make(Button source, Transform parent, string name)
        {
            Button button = Object.Instantiate(source, parent);
            button.name = name;
            button.gameObject.SetActive(false);
            foreach (UIGamePad pad in button.GetComponents<UIGamePad>())
            {
                Object.DestroyImmediate(pad);
            }
            for (int i = button.transform.childCount - 1; i >= 0; i--)
            {
                Object.DestroyImmediate(button.transform.GetChild(i).gameObject);
            }
            button.onClick = new Button.ButtonClickedEvent();
            Image icon = new GameObject("Icon", typeof(RectTransform)).AddComponent<Image>();
            icon.transform.SetParent(button.transform, false);
            icon.rectTransform.anchorMin = new Vector2(0.2f, 0.2f);
            icon.rectTransform.anchorMax = new Vector2(0.8f, 0.8f);
            icon.rectTransform.offsetMin = icon.rectTransform.offsetMax = Vector2.zero;
            icon.sprite = Ui.Art("gear.png");
            icon.color = Jotunn.Managers.GUIManager.Instance.ValheimOrange;
            icon.preserveAspect = true;
            // The icon ignores raycasts so that clicks land on the button beneath it.
            icon.raycastTarget = false;
            return button;
        }

        public static void Refresh(InventoryGui gui)
        {
            if (_button == null)
            {
                return;
            }
            Container target = CurrentContainer(gui);
            bool show = target != null && target.IsOwner() && IsBuilt(target) && Wards.Allow(target.transform.position);
            // Placement happens only when the gear turns visible, not on every refresh.
            if (show != _button.gameObject.activeSelf)
            {
                if (show)
                {
                    Place((RectTransform)_button.transform, (RectTransform)gui.m_stackAllButton.transform);
                }
                _button.gameObject.SetActive(show);
            }
            if (target != null)
            {
                string title = ChestLabel.TitleOf(target);
                if (title != null)
                {
                    gui.m_containerName.text = title;
                }
                // Runs on every refresh, but FitName returns at once unless the title text or the
                // gear's visibility has changed.
                FitName(gui.m_containerName, (RectTransform)_button.transform, show);
            }
        }

        private static void FitName(TMP_Text name, RectTransform gear, bool gearShown)
        {
            if (name.text == _fitted && gearShown == _fittedBesideGear)
            {
                return;
            }
            _fitted = name.text;
            _fittedBesideGear = gearShown;
            // Starts again from the original size each time, so a shorter title grows back.
            name.fontSize = _nameSize;

            if (!gearShown)
            {
                return;
            }
            // Finds the gear's left edge in the title's local x, less Gap, as the point where the
            // title must stop.
            float stop = name.transform.InverseTransformPoint(gear.TransformPoint(new Vector3(gear.rect.xMin, 0f, 0f))).x - Gap;
            // The room is twice the distance from the title rect's centre to the stop. For
            // example, a stop of 100 with the centre at 0 gives 200, and a 250-wide title drops to
            // 0.8 of its size.
            float room = 2f * (stop - name.rectTransform.rect.center.x);
            float width = name.GetPreferredValues(name.text, float.PositiveInfinity, float.PositiveInfinity).x;
            if (room > 0f && width > room)
            {
                name.fontSize = _nameSize * room / width;
            }
        }

        private static void Place(RectTransform gear, RectTransform beside)
        {
            // Square, as tall as the button beside it, to its left and level with it.
            float side = beside.rect.height;
            gear.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, side);
            gear.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, side);
            Vector3 at = beside.localPosition;
            // Shifts the gear so its right edge sits Gap to the left of the other button's left
            // edge, each edge measured from its own pivot in the shared parent.
            at.x += beside.rect.xMin - Gap - gear.rect.xMax;
            at.y += beside.rect.center.y - gear.rect.center.y;
            gear.localPosition = at;
        }

        public static bool IsBuilt(Container chest)
        {
            // Only containers under a Piece that a player placed count as built.
            Piece piece = chest.GetComponentInParent<Piece>();
            return piece != null && piece.IsPlacedByPlayer();
        }

        private static void Click()
        {
            Container chest = OpenChest;
            if (chest == null)
            {
                return;
            }
            // The rules screen toggles only when ChestRules.Save returns a ZDO for the chest.
            ZDO zdo = ChestRules.Save(chest);
            if (zdo != null)
            {
                ChestScreen.Toggle(chest, zdo);
            }
        }
    }
}
