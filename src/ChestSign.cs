using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace LorsaVel.TIMS;

/// <summary>
/// A name written over a chest, in a copy of the text of the game's own sign, on a world-space canvas of its own.
/// </summary>
internal class ChestSign
{
    /// <summary>The metres one unit of the canvas is drawn at, before the fitted size is applied.</summary>
    private const float Unit = 0.01f;

    /// <summary>The font size the text is laid out at.</summary>
    private const float Usual = 16;

    private readonly RectTransform _rect;
    private readonly TextMeshProUGUI _text;

    /// <summary>The text of the game's own sign, copied for every chest.</summary>
    private static TextMeshProUGUI _model;

    private ChestSign(RectTransform rect, TextMeshProUGUI text)
    {
        _rect = rect;
        _text = text;
    }

    /// <summary>A sign under the chest, or null while the game's own sign cannot be found.</summary>
    public static ChestSign Create(Transform chest)
    {
        TextMeshProUGUI model = Model();

        if (model == null)
        {
            return null;
        }

        var canvasObject = new GameObject("TIMS name", typeof(RectTransform), typeof(Canvas));
        canvasObject.layer = model.gameObject.layer;
        canvasObject.transform.SetParent(chest, false);

        Canvas canvas = canvasObject.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.additionalShaderChannels = AdditionalCanvasShaderChannels.Normal | AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.Tangent;

        TextMeshProUGUI text = UnityEngine.Object.Instantiate(model, canvasObject.transform, false);
        text.gameObject.SetActive(true);

        RectTransform rect = text.rectTransform;
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.offsetMin = rect.offsetMax = Vector2.zero;

        rect.localPosition = Vector3.zero;
        rect.localRotation = Quaternion.identity;
        rect.localScale = Vector3.one;

        text.margin = Vector4.zero;
        text.richText = true;
        text.color = Color.white;
        text.raycastTarget = false;

        // Words wrap rather than letters.
        text.textWrappingMode = TextWrappingModes.Normal;
        text.overflowMode = TextOverflowModes.Overflow;

        // The size comes from Fit, not from the text itself.
        text.enableAutoSizing = false;
        text.fontSize = Usual;

        return new ChestSign((RectTransform)canvasObject.transform, text);
    }

    /// <summary>Shows or hides the sign.</summary>
    public void Show(bool show)
    {
        _rect.gameObject.SetActive(show);
    }

    /// <summary>
    /// How much of the room a name asks for, in metres, at the size it would be written at, capped to the room.
    /// </summary>
    public Vector2 Measure(string name, Vector2 room)
    {
        float size = Fit(name, room / Unit);

        Vector2 wanted = _text.GetPreferredValues(name, room.x / Unit / size, float.PositiveInfinity) * (size * Unit);

        // A little spare on both axes.
        wanted *= new Vector2(1.05f, 1.02f);

        return Vector2.Min(room, wanted);
    }

    /// <summary>Writes the name on the sign, at whatever size will fit the given room.</summary>
    public void Write(string name, Vector3 at, Quaternion facing, Vector2 size, Vector2 scale)
    {
        _text.text = name;
        _text.alignment = TextAlignmentOptions.Center;

        float fitted = Fit(name, size / Unit);

        _rect.sizeDelta = size / Unit / fitted;
        _rect.localScale = new Vector3(Unit * fitted / scale.x, Unit * fitted / scale.y, Unit);
        _rect.SetPositionAndRotation(at, facing);
    }

    /// <summary>
    /// The biggest scale, no more than 1, at which the name fits the room: halved until it fits,
    /// then narrowed between that and the next size up.
    ///
    /// The longest word must fit on a line of its own, so no word is broken across lines.
    /// </summary>
    private float Fit(string name, Vector2 room)
    {
        float longest = _text.GetPreferredValues(OneWordPerLine(name), float.PositiveInfinity, float.PositiveInfinity).x;

        bool Fits(float attempt)
        {
            Vector2 within = room / attempt;

            return longest * 1.02f <= within.x
                && _text.GetPreferredValues(name, within.x, float.PositiveInfinity).y <= within.y;
        }

        float fitted = 1;

        while (fitted > 1e-6f && !Fits(fitted))
        {
            fitted /= 2;
        }

        if (fitted == 1)
        {
            return fitted;
        }

        float unfitting = fitted * 2;

        for (int step = 0; step < 7; step++)
        {
            float midpoint = (fitted + unfitting) / 2;

            if (Fits(midpoint))
            {
                fitted = midpoint;
            }
            else
            {
                unfitting = midpoint;
            }
        }

        return fitted;
    }

    /// <summary>The name with every space made a line of its own, to measure its longest word as the widest line in it.</summary>
    private static string OneWordPerLine(string name)
    {
        var rows = new StringBuilder();
        bool inMarkup = false;

        foreach (char letter in name)
        {
            // Spaces inside rich-text tags are not breaks between words.
            inMarkup = letter == '<' || (inMarkup && letter != '>');
            rows.Append(!inMarkup && letter == ' ' ? '\n' : letter);
        }

        return rows.ToString();
    }

    /// <summary>The sign's own text, from a sign in the game.</summary>
    private static TextMeshProUGUI Model()
    {
        if (_model == null && ZNetScene.instance != null)
        {
            GameObject signPrefab = ZNetScene.instance.GetPrefab("sign");
            Sign sign = signPrefab != null ? signPrefab.GetComponentInChildren<Sign>(true) : null;

            if (sign == null)
            {
                sign = ZNetScene.instance.m_prefabs
                    .Where(prefab => prefab != null)
                    .Select(prefab => prefab.GetComponentInChildren<Sign>(true))
                    .FirstOrDefault(found => found != null);
            }

            _model = sign != null ? sign.m_textWidget : null;
        }

        return _model;
    }
}
