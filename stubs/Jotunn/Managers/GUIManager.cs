// Replacement for Jotunn: GUIManager, the game's UI colours and sprites and helpers building
// stock UI pieces as plain GameObjects with the UI stand-in components. Sprites are blank white
// textures named after the game sprite asked for, made once per name.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public class GUIManager
    {
        private static GUIManager _instance;

        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public static GUIManager Instance
        {
            get { return _instance ?? (_instance = new GUIManager()); }
        }

        public Color ValheimOrange = new Color(1f, 0.631f, 0.235f, 1f);

        public Color ValheimBeige = new Color(1f, 0.889f, 0.7f, 1f);

        public DefaultControls.Resources ValheimControlResources
        {
            get
            {
                return new DefaultControls.Resources
                {
                    standard = GetSprite("UISprite"),
                    background = GetSprite("Background")
                };
            }
        }

        public Sprite GetSprite(string spriteName)
        {
            // Every name gets a sprite here, while Jotunn's GetSprite looks the name up among the
            // game's loaded assets and gives null when none matches.
            if (!_sprites.TryGetValue(spriteName, out Sprite sprite) || sprite == null)
            {
                Texture2D blank = new Texture2D(4, 4);
                Color32[] white = new Color32[16];
                for (int i = 0; i < white.Length; i++)
                {
                    white[i] = new Color32(255, 255, 255, 255);
                }
                blank.SetPixels32(white);
                sprite = Sprite.Create(blank, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                sprite.name = spriteName;
                _sprites[spriteName] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// A wood-textured panel. draggable is accepted but the panel is not made to follow the
        /// mouse in the stand-in.
        /// </summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f, bool draggable = true)
        {
            GameObject panel = new GameObject("Woodpanel", typeof(RectTransform));
            RectTransform rect = Place(panel, parent, anchorMin, anchorMax, position, width, height);
            Image image = panel.AddComponent<Image>();
            image.sprite = GetSprite("woodpanel_trophys");
            image.type = Image.Type.Sliced;
            return panel;
        }

        /// <summary>A button with an Image background and a legacy Text child holding text.</summary>
        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 position, float width = 0f, float height = 0f)
        {
            GameObject button = new GameObject("GUIButton", typeof(RectTransform));
            Place(button, parent, anchorMin, anchorMax, position, width, height);
            Image image = button.AddComponent<Image>();
            image.sprite = GetSprite("button");
            image.type = Image.Type.Sliced;
            Button clickable = button.AddComponent<Button>();
            clickable.targetGraphic = image;

            GameObject label = new GameObject("Text", typeof(RectTransform));
            RectTransform labelRect = (RectTransform)label.transform;
            labelRect.SetParent(button.transform, false);
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = new Vector2(1f, 1f);
            labelRect.sizeDelta = Vector2.zero;
            label.AddComponent<Text>().text = text;
            return button;
        }

        /// <summary>Gives a scrollbar the game's look: its track and handle get the game's sprites.</summary>
        public void ApplyScrollbarStyle(Scrollbar scrollbar)
        {
            Image track = scrollbar.GetComponent<Image>();
            if (track != null)
            {
                track.sprite = GetSprite("item_background");
            }
            Image handle = scrollbar.handleRect != null ? scrollbar.handleRect.GetComponent<Image>() : null;
            if (handle != null)
            {
                handle.sprite = GetSprite("UISprite");
            }
        }

        private static RectTransform Place(GameObject go, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 position, float width, float height)
        {
            RectTransform rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            rect.anchoredPosition = position;
            return rect;
        }
    }
}
