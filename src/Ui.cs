/*
 * Builds uGUI controls for dialogs by hand. Each piece starts as an empty RectTransform made by
 * Rect and pinned to its parent's top-left corner by Place, then gets Image, TextMeshPro or Button
 * components. Label copies its font from the crafting menu's text through Model. TextBox,
 * TextButton and CheckBox put Labels together with Jotunn's GUIManager sprites and colours.
 * TickBox lays three nested Pictures into a square, and Art turns embedded PNGs into sprites
 * cached in Loaded by resource name. Offsets are in pixels, and a negative y goes down from the
 * parent's top edge.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Jotunn.Managers;
using Jotunn.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorsaVel.TIMS
{
    // Pieces for hand-built dialogs in Valheim's look
    internal static class Ui
    {
        // A named rectangle, parented and anchored top left
        public static RectTransform Rect(string name, Transform parent,
            Vector2 topLeft, float width, float height)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).transform
                as RectTransform;
            Place(rect, parent, topLeft, width, height);
            return rect;
        }

        // Parents a rectangle the dialog already has
        public static void Place(RectTransform rect, Transform parent,
            Vector2 topLeft, float width, float height)
        {
            // worldPositionStays false keeps the local layout values instead of adjusting them to
            // hold the old world position.
            rect.SetParent(parent, false);
            // With anchors and pivot all at (0, 1), anchoredPosition is the offset of this rect's
            // top-left corner from the parent's top-left corner, so topLeft (10, -2) sits 10 right
            // and 2 down, and sizeDelta is exactly width by height.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = topLeft;
            rect.sizeDelta = new Vector2(width, height);
        }

        // A single line of Valheim text
        public static TMP_Text Label(Transform parent, Vector2 topLeft,
            float width, float height, int size = 18, TextAlignmentOptions align = TextAlignmentOptions.Left)
        {
            TextMeshProUGUI text = Rect("Text", parent, topLeft, width, height)
                .gameObject.AddComponent<TextMeshProUGUI>();

            // Borrowing the font and shared material from existing game text gives the same face
            // and outline; Model reads InventoryGui.instance without a check, so the inventory GUI
            // must exist before any label is made.
            TMP_Text model = Model();
            text.font = model.font;
            text.fontSharedMaterial = model.fontSharedMaterial;

            text.fontSize = size;
            text.color = GUIManager.Instance.ValheimBeige;
            text.alignment = align;
            // Long text is cut to one line ending in an ellipsis instead of wrapping out of its
            // fixed height.
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            // Not a raycast target, so the label never takes clicks meant for the button or row
            // under it.
            text.raycastTarget = false;
            // With rich text off, angle brackets in names show literally instead of being read as
            // tags.
            text.richText = false;
            return text;
        }

        // A line of text wearing the same face as the crafting menu's recipe names
        private static TMP_Text Model()
        {
            InventoryGui vanilla = InventoryGui.instance;
            Transform title = vanilla.m_recipeElementPrefab.transform.Find("name");

            TMP_Text title_text;
            // Falls back to the recipe name text when the prefab has no "name" child or that child
            // has no TMP_Text.
            return title != null && title.TryGetComponent(out title_text)
                ? title_text
                : vanilla.m_recipeName;
        }

        // A single line of text anyone could type
        public static TMP_InputField TextBox(Transform parent, Vector2 topLeft,
            float width, float height, string hint)
        {
            RectTransform box = Rect("Search", parent, topLeft, width, height);
            Image image = box.gameObject.AddComponent<Image>();
            image.sprite = GUIManager.Instance.GetSprite("text_field");
            image.type = Image.Type.Sliced;

            // The text area is inset 10 pixels from the left and 2 from the top, and is 20
            // narrower and 4 shorter, which keeps text inside the sliced frame; a 200 by 30 box
            // gives a 180 by 26 area at (10, -2).
            RectTransform area = Rect("Text area", box, new Vector2(10f, -2f),
                width - 20f, height - 4f);
            // RectMask2D clips typed text that runs past the area's edges.
            area.gameObject.AddComponent<RectMask2D>();

            TMP_Text placeholder = Label(area, Vector2.zero, width - 20f, height - 4f, 16,
                TextAlignmentOptions.MidlineLeft);
            placeholder.text = hint;
            placeholder.fontStyle = FontStyles.Italic;
            // Faded italic sets the hint apart from typed text.
            placeholder.color = new Color(1f, 1f, 1f, 0.45f);

            TMP_Text content = Label(area, Vector2.zero, width - 20f, height - 4f, 16,
                TextAlignmentOptions.MidlineLeft);
            content.color = Color.white;
            // Typed text keeps its full length, since an ellipsis would cut the text the input
            // field scrolls through.
            content.overflowMode = TextOverflowModes.Overflow;

            // The field is wired to the viewport, text and placeholder built above, and shows the
            // placeholder while it is empty.
            TMP_InputField field = box.gameObject.AddComponent<TMP_InputField>();
            field.targetGraphic = image;
            field.textViewport = area;
            field.textComponent = content;
            field.placeholder = placeholder;
            field.fontAsset = content.font;
            field.pointSize = 16f;
            field.richText = false;
            field.lineType = TMP_InputField.LineType.SingleLine;
            field.customCaretColor = true;
            field.caretColor = Color.white;
            return field;
        }

        // A button whose only face is its orange text
        public static Button TextButton(Transform parent, string text,
            Vector2 topLeft, float width, float height, System.Action onClick)
        {
            // Jotunn makes its stock button at zero anchors, then Place re-parents and re-anchors
            // it to the top-left layout used by every other piece here.
            GameObject made = GUIManager.Instance.CreateButton(string.Empty, parent,
                Vector2.zero, Vector2.zero, Vector2.zero, width, height);
            Place(made.transform as RectTransform, parent, topLeft, width, height);
            // The stock legacy Text child is destroyed at once, not at the end of the frame, so
            // only the TextMeshPro label below shows.
            Object.DestroyImmediate(made.GetComponentInChildren<Text>(true).gameObject);

            TMP_Text label = Label(made.transform, Vector2.zero, width, height, 18,
                TextAlignmentOptions.Center);
            label.text = text;
            label.color = GUIManager.Instance.ValheimOrange;

            Button button = made.GetComponent<Button>();
            button.onClick.AddListener(() => onClick());
            return button;
        }

        // The tick sprite on a bronze square
        public static Image TickBox(Transform square, float size)
        {
            // inset centres the 18-pixel frame in the square: size 28 gives inset 5, so the edge
            // sits at (5, -5), the 16-pixel hole at (6, -6) leaves a 1-pixel bronze rim, and the
            // 14-pixel tick sits at (7, -7) inside the hole.
            float inset = (size - 18f) / 2f;

            Image edge = Picture(square, new Vector2(inset, -inset), 18f, null);
            edge.color = new Color(0.55f, 0.43f, 0.27f);

            Image hole = Picture(square, new Vector2(inset + 1f, -inset - 1f), 16f, null);
            hole.color = new Color(0.09f, 0.07f, 0.07f);

            Image mark = Picture(square, new Vector2(inset + 2f, -inset - 2f), 14f,
                Art("tick.png"));
            mark.color = GUIManager.Instance.ValheimOrange;
            return mark;
        }

        // A tick box on a clickable blank with a label after it
        public static Image CheckBox(Transform parent, string text, Vector2 topLeft,
            float width, float height, System.Action onClick)
        {
            RectTransform row = Rect(text, parent, topLeft, width, height);
            // The blank Image is the button's target graphic and gives the whole row a surface
            // that takes clicks.
            Image blank = row.gameObject.AddComponent<Image>();

            Button button = row.gameObject.AddComponent<Button>();
            button.targetGraphic = blank;
            ColorBlock colors = button.colors;
            // Clear at rest and when selected, with a faint white wash on hover or press, so the
            // row shows feedback only while pointed at.
            colors.normalColor = colors.selectedColor = Color.clear;
            colors.pressedColor = colors.highlightedColor = new Color(1f, 1f, 1f, 0.08f);
            button.colors = colors;
            button.onClick.AddListener(() => onClick());

            // The label starts at height + 4, which clears the tick box of side height at the
            // row's left.
            Label(row, new Vector2(height + 4f, 0f), width - height - 4f, height, 18,
                TextAlignmentOptions.MidlineLeft).text = text;

            // Returns the tick image, not the button; the click itself only runs onClick.
            return TickBox(row, height);
        }

        // A masked scrollbox with a Valheim-styled scrollbar beside its content
        public static ScrollRect Scroller(RectTransform view, float width,
            float height, float barWidth, float step, out RectTransform content)
        {
            view.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, 0.35f);
            view.gameObject.AddComponent<RectMask2D>();

            // Content is narrower by barWidth so rows never sit under the scrollbar, and it starts
            // exactly as tall as the view, so nothing scrolls until its height is raised.
            content = Rect("Content", view, Vector2.zero, width - barWidth, height);

            ScrollRect scroll = view.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            // Clamped movement without inertia stops the content exactly at its ends;
            // scrollSensitivity scales how far a wheel turn moves it.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = step;
            scroll.inertia = false;
            scroll.viewport = view;
            scroll.content = content;

            GameObject bar = DefaultControls.CreateScrollbar(GUIManager.Instance.ValheimControlResources);
            // The scrollbar fills the view's rightmost barWidth pixels, the strip the content
            // leaves free.
            Place(bar.transform as RectTransform, view, new Vector2(width - barWidth, 0f), barWidth, height);

            Scrollbar scrollbar = bar.GetComponent<Scrollbar>();
            // BottomToTop matches a vertical ScrollRect, where a value of 1 is the top of the
            // content.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            GUIManager.Instance.ApplyScrollbarStyle(scrollbar);
            scroll.verticalScrollbar = scrollbar;
            // AutoHide hides the bar while the content fits inside the view.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            return scroll;
        }

        // A sprite that never takes hits
        public static Image Picture(Transform parent, Vector2 topLeft, float size, Sprite sprite = null)
        {
            Image image = Rect("Image", parent, topLeft, size, size)
                .gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.raycastTarget = false;
            return image;
        }

        // A png slipped into the dll as an embedded resource
        public static Sprite Art(string file)
        {
            Sprite sprite;
            // A cached sprite is reused unless Unity has destroyed it; a destroyed one compares
            // equal to null, so the PNG is read again.
            if (Loaded.TryGetValue(file, out sprite) && sprite != null)
                return sprite;

            // file must be the full manifest resource name embedded in this assembly.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file))
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                // The 2 by 2 size serves only to construct the texture; width and height are read
                // after the bytes load, so the sprite spans the whole loaded image with its pivot
                // in the centre.
                Texture2D art = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                AssetUtils.LoadImage(art, bytes.ToArray());
                sprite = Sprite.Create(art, new Rect(0, 0, art.width, art.height),
                    new Vector2(0.5f, 0.5f));
            }

            // Stored under the same resource name, replacing any destroyed entry.
            Loaded[file] = sprite;
            return sprite;
        }

        private static readonly Dictionary<string, Sprite> Loaded = new Dictionary<string, Sprite>();
    }
}
