// Stand-in for TextMesh Pro (TMPro, not served here): text components holding their text and colour, and TMP_InputField with
// text, onSubmit/onValueChanged/onEndEdit, characterLimit (truncates), richText, lineType and focus (Select/ActivateInputField).
// Nothing is drawn. OnSubmit (ISubmitHandler) is the player pressing Enter in the field.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private float m_fontSize = 36f;
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected bool m_RichText = true;
        [SerializeField] protected LineType m_LineType;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] private SubmitEvent m_OnSubmit = new();
        [SerializeField] private SubmitEvent m_OnEndEdit = new();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new();

        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
        public bool isFocused { get; private set; }
        public LineType lineType { get => m_LineType; set => m_LineType = value; }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public bool richText { get => m_RichText; set => m_RichText = value; }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); }
        }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool notify)
        {
            value ??= "";
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\r", "");
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value[..m_CharacterLimit];
            if (value == m_Text) return;
            m_Text = value;
            if (m_TextComponent) m_TextComponent.text = value;
            if (notify) m_OnValueChanged.Invoke(value);
        }

        public override void Select() { base.Select(); ActivateInputField(); }
        public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        // Enter: submits (a multi-line-newline field adds a line instead).
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (m_LineType == LineType.MultiLineNewline) { text = m_Text + "\n"; return; }
            m_OnEndEdit.Invoke(m_Text);
            m_OnSubmit.Invoke(m_Text);
        }
    }
}
