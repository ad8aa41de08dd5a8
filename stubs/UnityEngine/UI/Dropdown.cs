// Stand-in for the Unity engine: Dropdown (options, value, caption; Show builds a plain list of toggles over a blocker).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private GameObject m_List, m_Blocker;
        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Text itemText { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }
        private void Set(int v, bool notify)
        {
            if (v == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(v, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }
        public void RefreshShownValue()
        {
            var d = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = d != null && d.text != null ? d.text : "";
        }
        protected override void Awake() { if (template != null) template.gameObject.SetActive(false); }
        protected override void Start() { RefreshShownValue(); }
        protected override void OnDisable() { Hide(); }

        private static GameObject NewUi(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }
        private static void Stretch(GameObject go) { var rt = (RectTransform)go.transform; rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one; rt.sizeDelta = Vector2.zero; rt.anchoredPosition = Vector2.zero; }
        // Opens the list: one toggle per option, above a blocker that closes it.
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_List != null) return;
            var parentCanvas = GetComponentInParent<Canvas>();
            if (parentCanvas == null) return;
            var root = parentCanvas.rootCanvas;
            m_Blocker = CreateBlocker(root);
            m_List = NewUi("Dropdown List", root.transform);
            var c = m_List.AddComponent<Canvas>(); c.overrideSorting = true; c.sortingOrder = 30000;
            m_List.AddComponent<GraphicRaycaster>();
            // The template is only read for its size: unlike Unity, which copies the template and
            // its item for each option, this stub builds bare Image, Text and Toggle objects with
            // no scroll view.
            if (template != null) { var rt = (RectTransform)m_List.transform; rt.sizeDelta = template.rect.size; }
            for (int i = 0; i < m_Options.Count; i++)
            {
                int index = i; var o = m_Options[i];
                var item = NewUi("Item " + i + ": " + o.text, m_List.transform);
                var bg = item.AddComponent<Image>();
                var label = NewUi("Item Label", item.transform).AddComponent<Text>();
                label.text = o.text ?? "";
                if (itemText != null) { label.font = itemText.font; label.fontSize = itemText.fontSize; label.color = itemText.color; label.alignment = itemText.alignment; }
                if (o.image != null) NewUi("Item Image", item.transform).AddComponent<Image>().sprite = o.image;
                var t = item.AddComponent<Toggle>();
                t.targetGraphic = bg;
                t.SetIsOnWithoutNotify(i == m_Value);
                t.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
        }
        public void Hide()
        {
            // The list is destroyed at once here, whereas Unity fades it out and destroys it after
            // a short delay.
            if (m_List != null) { Destroy(m_List); m_List = null; }
            if (m_Blocker != null) { var b = m_Blocker; m_Blocker = null; DestroyBlocker(b); }
            if (IsActive()) Select();
        }
        protected virtual GameObject CreateBlocker(Canvas rootCanvas)
        {
            var blocker = NewUi("Blocker", rootCanvas.transform);
            Stretch(blocker);
            var c = blocker.AddComponent<Canvas>(); c.overrideSorting = true; c.sortingOrder = 29999;
            blocker.AddComponent<GraphicRaycaster>();
            blocker.AddComponent<Image>().color = Color.clear;
            blocker.AddComponent<Button>().onClick.AddListener(Hide);
            return blocker;
        }
        protected virtual void DestroyBlocker(GameObject blocker) { Destroy(blocker); }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
    }
}
