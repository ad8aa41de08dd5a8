// Stand-in for the Unity engine: selectable controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar) and their settings structs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    [Serializable] public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        public static ColorBlock defaultColorBlock
        {
            get
            {
                var g = new Color(0.78f, 0.78f, 0.78f, 1f);
                return new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = g, selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(g.r, g.g, g.b, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f };
            }
        }
    }
    [Serializable] public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
        public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        private bool m_Interactable = true;
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        private Navigation m_Navigation = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; Tint(); } }
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
        public bool interactable { get { return m_Interactable; } set { if (m_Interactable == value) return; m_Interactable = value; Tint(); } }
        public virtual bool IsInteractable()
        {
            float a; bool i, b;
            CanvasGroup.Combined(gameObject, out a, out i, out b);
            return m_Interactable && i;
        }
        /// <summary>
        /// Only the normal and disabled colors are applied here, instantly, and only from
        /// interactable, colors and OnEnable, so hover, press and select never change the tint;
        /// Unity also tints the highlighted, pressed and selected states and fades over
        /// fadeDuration. SpriteSwap and Animation transitions do nothing in this stub.
        /// </summary>
        private void Tint()
        {
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            var c = IsInteractable() ? m_Colors.normalColor : m_Colors.disabledColor;
            targetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, 0f, true, true);
        }
        protected override void OnEnable() { Tint(); }
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }
        /// <summary>
        /// Empty in this stub, so arrow keys never move the selection; Unity's Selectable moves it
        /// to the neighbor that navigation picks.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }
        private void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        private Graphic m_Graphic;
        public Graphic graphic { get { return m_Graphic; } set { m_Graphic = value; Show(); } }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private ToggleGroup m_Group;
        private bool m_IsOn;
        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null) { m_Group.RegisterToggle(this); if (m_IsOn) m_Group.NotifyToggleOn(this); }
            }
        }
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }
        private void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            // A group that does not allow switching off keeps its last toggle on.
            if (!value && m_Group != null && m_Group.isActiveAndEnabled && !m_Group.allowSwitchOff && !m_Group.ActiveToggles().Any(t => t != this)) return;
            m_IsOn = value;
            if (m_IsOn && m_Group != null && m_Group.isActiveAndEnabled) m_Group.NotifyToggleOn(this, notify);
            Show();
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
        /// <summary>
        /// The graphic's alpha jumps straight to 1 or 0 here; Unity cross-fades it over a short
        /// time unless the toggle transition is None.
        /// </summary>
        private void Show() { if (m_Graphic != null) m_Graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f); }
        protected override void OnEnable() { base.OnEnable(); if (m_Group != null) m_Group.RegisterToggle(this); Show(); }
        protected override void OnDisable() { if (m_Group != null) m_Group.UnregisterToggle(this); }
        private void Flip() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Flip(); }
        public virtual void OnSubmit(BaseEventData eventData) { Flip(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }
        private readonly List<Toggle> m_Toggles = new List<Toggle>();
        public void RegisterToggle(Toggle t) { if (!m_Toggles.Contains(t)) m_Toggles.Add(t); }
        public void UnregisterToggle(Toggle t) { m_Toggles.Remove(t); }
        /// <summary>
        /// Unity throws when the toggle is not registered in this group; this stub just turns the
        /// others off.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in m_Toggles.ToArray())
            {
                if (t == toggle || !t.isOn) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
        public bool AnyTogglesOn() { return m_Toggles.Any(t => t != null && t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t != null && t.isOn).ToList(); }
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff; allowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
            allowSwitchOff = old;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        private float m_Min, m_Max = 1f, m_Value;
        private RectTransform m_Fill, m_Handle;
        private Direction m_Direction;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get { return m_Min; } set { m_Min = value; Set(m_Value, true); } }
        public float maxValue { get { return m_Max; } set { m_Max = value; Set(m_Value, true); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; Show(); } }
        public RectTransform fillRect { get { return m_Fill; } set { m_Fill = value; Show(); } }
        public RectTransform handleRect { get { return m_Handle; } set { m_Handle = value; Show(); } }
        public virtual float value { get { return m_Value; } set { Set(value, true); } }
        public float normalizedValue { get { return Mathf.Approximately(m_Min, m_Max) ? 0f : Mathf.InverseLerp(m_Min, m_Max, value); } set { this.value = Mathf.Lerp(m_Min, m_Max, value); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_Min, m_Max), Mathf.Max(m_Min, m_Max));
            if (m_Value == v) { Show(); return; }
            m_Value = v; Show();
            if (sendCallback) onValueChanged.Invoke(v);
        }
        private int Axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }
        private bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        private void Show()
        {
            float n = normalizedValue; int a = Axis;
            if (m_Fill != null)
            {
                Vector2 mn = Vector2.zero, mx = Vector2.one;
                if (Reversed) mn[a] = 1f - n; else mx[a] = n;
                m_Fill.anchorMin = mn; m_Fill.anchorMax = mx;
            }
            if (m_Handle != null)
            {
                Vector2 mn = Vector2.zero, mx = Vector2.one;
                mn[a] = mx[a] = Reversed ? 1f - n : n;
                m_Handle.anchorMin = mn; m_Handle.anchorMax = mx;
            }
        }
        /// <summary>
        /// Unlike Unity, this ignores which pointer button drags and maps the pointer over the
        /// slider's own rect with no grab offset; Unity uses the rect of the handle's or fill's
        /// parent and keeps the point where the handle was grabbed.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            var rt = transform as RectTransform; Vector2 lp;
            if (rt == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out lp)) return;
            var r = rt.rect; int a = Axis;
            float n = Mathf.Clamp01((lp[a] - r.min[a]) / r.size[a]);
            normalizedValue = Reversed ? 1f - n : n;
        }
    }

    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        private float m_Value, m_Size = 0.2f;
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
        public float value { get { return m_Value; } set { Set(value, true); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp01(input);
            if (v == m_Value) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
        /// <summary>
        /// This moves the value by the pointer's frame delta over the free track length and never
        /// positions handleRect; Unity places the handle from value and size and drags from the
        /// pointer position.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            var rt = transform as RectTransform;
            if (rt == null || !IsInteractable()) return;
            bool h = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            float len = (h ? rt.rect.width : rt.rect.height) * (1f - m_Size);
            if (len <= 0f) return;
            float d = (h ? eventData.delta.x : eventData.delta.y) / len;
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom) d = -d;
            value = m_Value + d;
        }
    }
}
