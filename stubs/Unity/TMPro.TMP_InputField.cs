// Stand-in for TextMeshPro: TMP_InputField. It holds its text (cut to characterLimit) and shows it
// in textComponent, with the placeholder shown only while the text is empty. Setting text fires
// onValueChanged when it changes; ActivateInputField focuses the field and DeactivateInputField
// (also run when the field is disabled) unfocuses it and fires onEndEdit. There is no typing.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string m_Text = string.Empty;
        private int m_CharacterLimit;
        private RectTransform m_TextViewport;
        private TMP_Text m_TextComponent;
        private Graphic m_Placeholder;
        private TMP_FontAsset m_GlobalFontAsset;
        private float m_GlobalPointSize = 14f;
        private bool m_RichText = true;
        private LineType m_LineType = LineType.SingleLine;
        private bool m_CustomCaretColor;
        private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        private SubmitEvent m_OnEndEdit = new SubmitEvent();
        private OnValidateInput m_OnValidateInput;
        private bool m_Focused;
        private bool m_WasCanceled;

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        private void SetText(string value, bool notify)
        {
            value = value ?? string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            if (value == m_Text)
            {
                return;
            }
            m_Text = value;
            UpdateLabel();
            if (notify)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = m_Text.Length == 0;
            }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public RectTransform textViewport
        {
            get { return m_TextViewport; }
            set { m_TextViewport = value; }
        }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        /// <summary>
        /// Font asset and point size are only held here; TextMeshPro's setters also pass them on to
        /// textComponent and to a TMP_Text placeholder.
        /// </summary>
        public TMP_FontAsset fontAsset
        {
            get { return m_GlobalFontAsset; }
            set { m_GlobalFontAsset = value; }
        }

        public float pointSize
        {
            get { return m_GlobalPointSize; }
            set { m_GlobalPointSize = value; }
        }

        public bool richText
        {
            get { return m_RichText; }
            set { m_RichText = value; }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        public bool customCaretColor
        {
            get { return m_CustomCaretColor; }
            set { m_CustomCaretColor = value; }
        }

        public Color caretColor
        {
            get { return m_CaretColor; }
            set { m_CaretColor = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnValidateInput onValidateInput
        {
            get { return m_OnValidateInput; }
            set { m_OnValidateInput = value; }
        }

        public bool isFocused
        {
            get { return m_Focused; }
        }

        // Whether the last edit was left by cancelling; nothing here cancels, so it stays false.
        public bool wasCanceled
        {
            get { return m_WasCanceled; }
        }

        public void ActivateInputField()
        {
            // Only interactability is checked; TextMeshPro also returns early when the field is
            // inactive or textComponent or its font is null.
            if (!IsInteractable())
            {
                return;
            }
            // Focus is set at once; TextMeshPro only flags the field and focuses it in its next
            // LateUpdate, so there isFocused is still false right after the call.
            m_Focused = true;
            m_WasCanceled = false;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused)
            {
                return;
            }
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        private void OnDisable()
        {
            DeactivateInputField();
        }
    }
}
