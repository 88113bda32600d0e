/*
 * Places a gear button near the inventory screen's armor readout, built from the stack-all button,
 * and adds the trash can next to it. Create must run before Refresh, which does nothing until
 * then. Refresh places the gear at the armor panel's center, or at the player panel's top-right
 * corner when the armor panel is hidden, then adds the saved offset and moves the trash can with
 * it. A plain click toggles the chest screen; a left drag with Ctrl held changes the saved offset
 * instead and cancels that click.
 */
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
    // Gear and trash can above the armor.
    internal static class BagGear
    {
        private const float Size = 30f;
        private static readonly Vector2 FromArmor = new Vector2(-15f, 62.5f);
        private static readonly Vector2 FromCorner = new Vector2(17f, -9f);
        private static RectTransform _gear;
        private static RectTransform _armor;

        public static void Create(InventoryGui gui)
        {
            TMPro.TMP_Text top = gui.m_armor;
            // The armor text's parent is the panel the gear is placed against; it is null when
            // there is no armor text.
            _armor = top != null ? top.transform.parent as RectTransform : null;
            Button gear = Gear.Make(gui.m_stackAllButton, gui.m_player, "TIMS bag gear");
            _gear = (RectTransform) gear.transform;
            // Placed just after the armor panel when they share a parent, so it draws above it;
            // otherwise it becomes the first child.
            _gear.SetSiblingIndex(_armor != null && _armor.parent == _gear.parent ? _armor.GetSiblingIndex() + 1 : 0);
            // Centered anchors and pivot make localPosition in Refresh set the button's center.
            _gear.anchorMin = _gear.anchorMax = _gear.pivot = new Vector2(0.5f, 0.5f);
            _gear.sizeDelta = new Vector2(Size, Size);

            Mover mover = gear.gameObject.AddComponent<Mover>();
            gear.onClick.AddListener(() =>
            {
                // Ignores the click that ends a Ctrl drag.
                if (!mover.Moved)
                {
                    ChestScreen.ToggleOwn();
                }
            });
            gear.gameObject.SetActive(true);
            TrashCan.Create(gui, _gear);
        }

        public static void Refresh(InventoryGui gui)
        {
            if (_gear == null)
            {
                return;
            }
            Vector2 at = _armor != null && _armor.gameObject.activeInHierarchy
                ? (Vector2) gui.m_player.InverseTransformPoint(_armor.TransformPoint(_armor.rect.center)) + FromArmor
                : gui.m_player.rect.max + FromCorner;
            _gear.localPosition = at + TimsPlugin.BagGearMoved.Value;
            TrashCan.Refresh(gui, _gear);
        }

        // Click opens the chests; drag with Ctrl held to move the pair.
        private class Mover : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            private bool _moving;
            private Vector2 _from;
            private Vector2 _grabbed;

            public bool Moved { get; private set; }

            public void OnPointerDown(PointerEventData data)
            {
                // Each new press clears the flag, so the next plain click works again.
                Moved = false;
            }

            public void OnBeginDrag(PointerEventData data)
            {
                // A move starts only with the left button, either Ctrl key held, and a press point
                // that maps into the parent.
                _moving = data.button == PointerEventData.InputButton.Left &&
                          (UnityInput.Current.GetKey(KeyCode.LeftControl) || UnityInput.Current.GetKey(KeyCode.RightControl)) &&
                          Find(data, data.pressPosition, out _grabbed);
                // The new offset is the starting offset plus the pointer's travel in parent space.
                // For example, from (0, 0), grabbed at (10, 10) and now at (40, 25), it gives (30,
                // 15).
                _from = TimsPlugin.BagGearMoved.Value;
                Moved |= _moving;
            }

            public void OnDrag(PointerEventData data)
            {
                if (_moving && Find(data, data.position, out Vector2 at))
                {
                    TimsPlugin.BagGearMoved.Value = _from + at - _grabbed;
                }
            }

            public void OnEndDrag(PointerEventData data)
            {
                // Moved stays true after the drag, so the click that follows is ignored.
                _moving = false;
            }

            private bool Find(PointerEventData data, Vector2 onScreen, out Vector2 at)
            {
                // Converts a screen point to the parent's local coordinates; a failed conversion
                // blocks the move or that step of it.
                return RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform) transform.parent, onScreen, data.pressEventCamera, out at);
            }
        }
    }
}
