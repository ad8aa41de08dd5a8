// Stand-in for the Unity engine: InputField (text with validation, label and placeholder, focus, end-edit).
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";
        private Text m_TextComponent;
        private Graphic m_Placeholder;
        private ContentType m_ContentType;
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public LineType lineType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public bool isFocused { get; private set; }
        // A new label shows the field's text from the frame's end on (the UI rebuild), so until then it keeps its own text.
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; m_LabelDirty = true; } }
        private bool m_LabelDirty;
        private void LateUpdate() { if (m_LabelDirty) UpdateLabel(); }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                m_ContentType = value;
                switch (value)
                {
                    case ContentType.Standard: inputType = InputType.Standard; characterValidation = CharacterValidation.None; break;
                    case ContentType.Autocorrected: inputType = InputType.AutoCorrect; characterValidation = CharacterValidation.None; break;
                    case ContentType.IntegerNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Integer; break;
                    case ContentType.DecimalNumber: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Decimal; break;
                    case ContentType.Alphanumeric: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Alphanumeric; break;
                    case ContentType.Name: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.Name; break;
                    case ContentType.EmailAddress: lineType = LineType.SingleLine; inputType = InputType.Standard; characterValidation = CharacterValidation.EmailAddress; break;
                    case ContentType.Password: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.None; break;
                    case ContentType.Pin: lineType = LineType.SingleLine; inputType = InputType.Password; characterValidation = CharacterValidation.Integer; break;
                }
                UpdateLabel();
            }
        }
        public string text { get { return m_Text; } set { SetText(value, true); } }

        private void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (value == m_Text) return;
            var sb = new StringBuilder();
            foreach (char ch in value)
            {
                if (lineType == LineType.SingleLine && (ch == '\n' || ch == '\r')) continue;
                char c = Validate(sb.ToString(), sb.Length, ch);
                if (c != '\0') sb.Append(c);
            }
            var t = sb.ToString();
            if (t == m_Text) { UpdateLabel(); return; }
            m_Text = t;
            UpdateLabel();
            if (notify) onValueChanged.Invoke(m_Text);
        }
        private char Validate(string t, int pos, char ch)
        {
            switch (characterValidation)
            {
                case CharacterValidation.Integer: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !t.Contains("-")) ? ch : '\0';
                case CharacterValidation.Decimal: return char.IsDigit(ch) || (ch == '-' && pos == 0 && !t.Contains("-")) || ((ch == '.' || ch == ',') && !t.Contains(".") && !t.Contains(",")) ? ch : '\0';
                case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) && ch < 128 ? ch : '\0';
                // This accepts any printable non-space ASCII character. Unity's EmailAddress
                // validation keeps only letters, digits and certain symbols, and limits where @
                // and dots may go.
                case CharacterValidation.EmailAddress: return ch > ' ' && ch < 127 ? ch : '\0';
                // Name validation lands here, so every character passes unchanged; Unity's Name
                // validation also adjusts letter case and limits spaces and apostrophes.
                default: return ch;
            }
        }
        // Typing as a user would: the old text is replaced (focus selects all), each key is validated and reported.
        public void TypeReplacing(string s)
        {
            var old = m_Text; m_Text = ""; bool any = false;
            foreach (char ch in s ?? "")
            {
                if (lineType == LineType.SingleLine && (ch == '\n' || ch == '\r')) continue;
                char c = Validate(m_Text, m_Text.Length, ch);
                if (c == '\0') continue;
                m_Text += c; any = true;
                UpdateLabel(); onValueChanged.Invoke(m_Text);
            }
            if (!any) { UpdateLabel(); if (old.Length > 0) onValueChanged.Invoke(m_Text); }
        }
        protected void UpdateLabel()
        {
            m_LabelDirty = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent != null) m_TextComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
        }
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            // Focus is taken at once. Unity's ActivateInputField only schedules it, so there
            // isFocused turns true on the field's next update.
            isFocused = true;
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }
        protected override void Start() { UpdateLabel(); }
        protected override void OnDisable() { DeactivateInputField(); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable() && !isFocused) ActivateInputField(); }
    }
}
