/*
 * Stand-in for TextMeshPro's text and input field. Not the real thing: no font is drawn; a text's
 * preferred height is its lines times its font size, and shownText is the text with its tags taken
 * out (honouring <noparse>) for the host to print. The host types through TMP_InputField.Type.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : Graphic
    {
        private string m_text = "";
        public float fontSize = 36f;
        public TMP_FontAsset font;
        [NonSerialized] private TMP_TextInfo info;

        public string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public TMP_TextInfo textInfo => info;

        /// The text as shown: rich-text tags removed, but not inside <noparse>.
        public string shownText
        {
            get
            {
                StringBuilder shown = new StringBuilder();
                bool noparse = false;
                for (int i = 0; i < m_text.Length; i++)
                {
                    int end = m_text[i] == '<' ? m_text.IndexOf('>', i) : -1;
                    if (end > i)
                    {
                        string tag = m_text.Substring(i + 1, end - i - 1);
                        if (!noparse || tag == "/noparse")
                        {
                            noparse = tag == "noparse";
                            i = end;
                            continue;
                        }
                    }
                    shown.Append(m_text[i]);
                }
                return shown.ToString();
            }
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) =>
            info = new TMP_TextInfo { characterCount = shownText.Count(c => !char.IsWhiteSpace(c)) };

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string[] lines = text.Split('\n');
            return new Vector2(lines.Max(l => l.Length) * fontSize / 2f, lines.Length * fontSize);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public TMP_Text textComponent;
        public SubmitEvent onEndEdit = new SubmitEvent();
        [NonSerialized] public OnValidateInput onValidateInput;
        public int selectionStringAnchorPosition;
        public int selectionStringFocusPosition;
        private string m_Text = "";

        public string text => m_Text;

        public void SetTextWithoutNotify(string value)
        {
            m_Text = value ?? "";
            if (textComponent != null) textComponent.text = m_Text;
        }

        /// For the host: selects all the text, as a click into the field does, types each key
        /// (a key that onValidateInput answers with '\0' is dropped) and ends the edit.
        public void Type(string keys)
        {
            selectionStringAnchorPosition = 0;
            selectionStringFocusPosition = m_Text.Length;
            foreach (char key in keys)
            {
                int start = Math.Min(selectionStringAnchorPosition, selectionStringFocusPosition);
                int end = Math.Max(selectionStringAnchorPosition, selectionStringFocusPosition);
                char added = onValidateInput != null ? onValidateInput(m_Text, selectionStringFocusPosition, key) : key;
                if (added == '\0') continue;
                SetTextWithoutNotify(m_Text.Remove(start, end - start).Insert(start, added.ToString()));
                selectionStringAnchorPosition = selectionStringFocusPosition = start + 1;
            }
            onEndEdit.Invoke(m_Text);
        }
    }
}
