// Stand-in for TextMeshPro: TMP_Text, the base of TextMeshPro text. It holds its string and look;
// measuring is plain: every glyph (spaces too) is fontSize wide and every line fontSize tall, and
// with wrapping on, words are put on a line while they fit the width.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = string.Empty;
        private TMP_FontAsset m_fontAsset;
        private Material m_sharedMaterial;
        private float m_fontSize = 36f;
        private bool m_enableAutoSizing;
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        private TextWrappingModes m_TextWrappingMode = TextWrappingModes.Normal;
        private TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        private FontStyles m_fontStyle = FontStyles.Normal;
        private bool m_isRichText = true;
        private Vector4 m_margin;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        // The colour's alpha.
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public TextWrappingModes textWrappingMode
        {
            get { return m_TextWrappingMode; }
            set { m_TextWrappingMode = value; }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set { m_isRichText = value; }
        }

        public virtual Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        // The size the text would take with no limit on width or height.
        public Vector2 GetPreferredValues(string text)
        {
            return Measure(text, float.PositiveInfinity);
        }

        // The size the text would take within the given width; height does not limit it.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            return Measure(text, width);
        }

        private Vector2 Measure(string text, float width)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Vector2.zero;
            }
            bool wrap = m_TextWrappingMode == TextWrappingModes.Normal && !float.IsInfinity(width);
            int most = 0;
            int count = 0;
            foreach (string paragraph in text.Split('\n'))
            {
                foreach (int glyphs in Lines(paragraph, wrap ? width : float.PositiveInfinity))
                {
                    most = Mathf.Max(most, glyphs);
                    count++;
                }
            }
            return new Vector2(most * m_fontSize, count * m_fontSize);
        }

        // The glyph count of each line one paragraph takes: words go on a line while it stays within
        // the width, and a word wider than the width on its own is broken between letters.
        private IEnumerable<int> Lines(string paragraph, float width)
        {
            if (float.IsInfinity(width) || paragraph.Length * m_fontSize <= width)
            {
                yield return paragraph.Length;
                yield break;
            }
            int fit = Mathf.Max(1, Mathf.FloorToInt(width / m_fontSize));
            int line = 0;
            foreach (string word in paragraph.Split(' '))
            {
                int length = word.Length;
                if (line > 0 && line + 1 + length <= fit)
                {
                    line += 1 + length;
                    continue;
                }
                if (line > 0)
                {
                    yield return line;
                }
                while (length > fit)
                {
                    yield return fit;
                    length -= fit;
                }
                line = length;
            }
            yield return line;
        }
    }
}
