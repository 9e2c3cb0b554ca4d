// Stand-in for TextMesh Pro (TMPro, not served here): text components holding their text and colour, and TMP_InputField with
// text, onSubmit, characterLimit (truncates) and lineType. Nothing is drawn. OnSubmit is the player pressing Enter in the field.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected LineType m_LineType;
        [SerializeField] private SubmitEvent m_OnSubmit = new();

        public SubmitEvent onSubmit => m_OnSubmit;
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool richText { get; set; } = true;
        public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text); } }

        public string text { get => m_Text; set => SetText(value); }
        public void SetTextWithoutNotify(string input) => SetText(input);

        private void SetText(string value)
        {
            value ??= "";
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\r", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value[..m_CharacterLimit];
            m_Text = value;
        }

        // Enter: submits (a multi-line-newline field adds a line instead).
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_LineType == LineType.MultiLineNewline) { text = m_Text + "\n"; return; }
            m_OnSubmit.Invoke(m_Text);
        }
    }
}
