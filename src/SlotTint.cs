/*
 * Tints each slot of a bag grid by the mark the sorter gives it and shows a faint icon of the item
 * due to fill an empty slot. After the grid redraws a bag, a Harmony postfix gives each slot
 * element a SlotTint the first time it sees it, then reuses it. It asks that tint to show the
 * slot's position. Show reads the mark from BagSlots at paint time, so the colours follow the
 * current sorter state rather than any cached one. Each tint owns two image layers, a stain and an
 * item icon, made once in Add.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;

namespace LorsaVel.TIMS {

    // ---- slot colour --------------------------------------------------
    // Blue where an item is to be filled in (FILL), red where one is kept (KEEP).
    // Every slot gets its own colour layer, coloured and faded from the mark it
    // reads at paint time, and a faint icon of the item a fill means to move in.
    internal class SlotTint : MonoBehaviour {
        private static readonly Color Red = new Color(0.62f, 0.13f, 0.09f);
        private static readonly Color Blue = new Color(0.14f, 0.31f, 0.56f);
        public const float Faint = 0.12f;
        public const float Strong = 0.85f;

        private float _strength;
        private Image _color;
        private Image _ghost;

        // One slot's tint for a mark at a strength. FILL blue, KEEP red, 0 nothing,
        // with the fade as the alpha of the tint over the slot.
        public static Color ColorOf(SlotMark mark, float strength) {
            // Any mark other than Fill or Keep gets Color.clear, whose alpha is zero, so it stays
            // invisible at any strength.
            var color = mark == SlotMark.Fill ? Blue : mark == SlotMark.Keep ? Red : Color.clear;
            // Red and Blue are built with alpha 1, so the strength becomes the alpha; Faint gives
            // 0.12, while a clear colour stays at 0.
            color.a *= strength;
            return color;
        }

        public static SlotTint Add(GameObject slot, float strength) {
            var tint = slot.AddComponent<SlotTint>();
            tint._strength = strength;
            // The icon layer is made before the stain, and each new layer is moved to the first
            // sibling. The stain therefore ends up below the icon, and the icon is inset 4 units
            // from the slot's edges.
            tint._ghost = Layer(slot.transform, "TIMS item", 4f);
            tint._ghost.color = new Color(1f, 1f, 1f, 0.3f);
            tint._ghost.preserveAspect = true;
            tint._color = Layer(slot.transform, "TIMS mark", 0f);
            tint._color.sprite = Ui.Art("stain.png");
            return tint;
        }

        public void Show(Player player, Vector2i at) {
            var mark = BagSlots.MarkOf(player, at);
            // Slots without a mark disable the stain instead of only painting it clear.
            _color.enabled = mark != SlotMark.None;
            _color.color = ColorOf(mark, _strength);
            // Neighbouring slots turn the stain half a turn against each other.
            _color.rectTransform.localEulerAngles = new Vector3(0, 0, ((at.x + at.y) % 2) * 180f);
            // The item a fill means to move in, drawn faintly over the stain while
            // the slot is still empty.
            var item = mark == SlotMark.Fill && player.GetInventory().GetItemAt(at.x, at.y) == null
                ? BagSlots.ItemFor(player, at) : null;
            // When the icon is hidden, its old sprite is kept but not drawn; the next fill
            // replaces it.
            _ghost.enabled = item != null;
            if (item != null) _ghost.sprite = item.GetIcon();
        }

        // A layer over the whole slot, named after the mod and drawn beneath the
        // slot's other children.
        private static Image Layer(Transform slot, string name, float inset) {
            var image = new GameObject(name, typeof(RectTransform)).AddComponent<Image>();
            var rect = image.rectTransform;
            rect.SetParent(slot, false);
            rect.SetAsFirstSibling();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(inset, inset);
            rect.offsetMax = new Vector2(-inset, -inset);
            // Without this the layers would catch clicks meant for the slot beneath them.
            image.raycastTarget = false;
            // Layers start hidden until Show decides what the slot needs.
            image.enabled = false;
            return image;
        }

        // After the grid redraws a bag, every slot is tinted by its mark.
        [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
        private static class InventoryGrid_UpdateGui {
            /// <summary>
            /// Harmony fills the triple-underscore parameters from the grid's private fields
            /// m_inventory and m_elements.
            /// </summary>
            private static void Postfix(Inventory ___m_inventory, List<InventoryElement> ___m_elements) {
                // Grids of anything other than a bag keep their normal look.
                if (!BagSlots.IsBag(___m_inventory)) return;
                var player = Player.m_localPlayer;
                foreach (var element in ___m_elements) {
                    // TryGetComponent keeps one tint per slot element across redraws, so layers
                    // are not stacked again on each update.
                    if (!element.TryGetComponent(out SlotTint tint)) tint = SlotTint.Add(element.gameObject, Faint);
                    tint.Show(player, element.Position);
                }
            }
        }
    }

}
