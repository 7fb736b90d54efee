// Stand-in for TextMeshPro (TMPro): TMP_Text/TextMeshProUGUI (text and the width metric the app scales by),
// TMP_InputField (text with its value-changed event, focus) and TMP_FontAsset. No glyphs are rendered; a glyph is
// taken as half the font size wide, an inline <sprite> as the full font size, other rich-text tags as nothing.
// src/TMPro/*.cs (enums and structs of the real package) are compiled into the app and stay there.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z#][^<>]*)>");

        public virtual string text { get; set; } = string.Empty;

        public float fontSize = 36f;

        /// <summary>Width of the longest line at the current font size.</summary>
        public float preferredWidth
        {
            get
            {
                if (string.IsNullOrEmpty(text))
                    return 0f;
                return text.Split('\n').Max(line => LineWidth(line));
            }
        }

        // There is no mesh; the metrics are computed from the text when asked.
        public void ForceMeshUpdate()
        {
        }

        private float LineWidth(string line)
        {
            float glyph = 0.5f * fontSize;
            float width = 0f;
            int last = 0;
            foreach (Match m in Tag.Matches(line))
            {
                width += (m.Index - last) * glyph;
                if (m.Groups[1].Value.Length == 0 && m.Groups[2].Value.StartsWith("sprite", StringComparison.OrdinalIgnoreCase))
                    width += fontSize;
                last = m.Index + m.Length;
            }
            return width + (line.Length - last) * glyph;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        // The one field that has the keyboard focus (Unity keeps one selected object).
        private static TMP_InputField _focused;

        private string _text = string.Empty;

        /// <summary>Setting a different text invokes onValueChanged, as typing does.</summary>
        public string text
        {
            get { return _text; }
            set
            {
                string old = _text;
                _text = value ?? string.Empty;
                if (_text != old) onValueChanged.Invoke(_text);
            }
        }

        public UnityEngine.Events.UnityEvent<string> onValueChanged = new UnityEngine.Events.UnityEvent<string>();

        public bool isFocused
        {
            get { return _focused == this && this != null && gameObject.activeInHierarchy; }
        }

        public void Select()
        {
            ActivateInputField();
        }

        public void ActivateInputField()
        {
            if (interactable && gameObject.activeInHierarchy)
                _focused = this;
        }
    }
}
