// Stand-in for the Unity engine: ScrollRect (content moved by drag and scroll, clamped to the viewport, inertia, normalized position).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        private RectTransform m_Viewport;
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : rectTransform; } }

        private bool m_Dragging;
        private Vector2 m_PointerStart, m_ContentStart, m_PrevPos;
        private bool m_HasPrev;

        // Content bounds in the view's local space.
        private void Bounds(out Rect view, out Rect c)
        {
            var vr = viewRect; view = vr.rect; c = view;
            if (content == null) return;
            var w = new Vector3[4]; content.GetWorldCorners(w);
            Vector2 mn = new Vector2(float.MaxValue, float.MaxValue), mx = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in w) { Vector2 l = vr.InverseTransformPoint(p); mn = Vector2.Min(mn, l); mx = Vector2.Max(mx, l); }
            c = Rect.MinMaxRect(mn.x, mn.y, mx.x, mx.y);
        }
        private float Norm(int a)
        {
            Rect v, c; Bounds(out v, out c);
            float range = c.size[a] - v.size[a];
            if (range <= 0f) return v.min[a] > c.min[a] ? 1f : 0f;
            return (v.min[a] - c.min[a]) / range;
        }
        private void SetNorm(int a, float n)
        {
            if (content == null) return;
            Rect v, c; Bounds(out v, out c);
            float range = c.size[a] - v.size[a];
            float want = v.min[a] - n * range;
            float d = want - c.min[a];
            if (Mathf.Abs(d) < 0.001f) return;
            var pos = content.anchoredPosition; pos[a] += d; content.anchoredPosition = pos;
            velocity = Vector2.zero;
        }
        public float horizontalNormalizedPosition { get { return Norm(0); } set { SetNorm(0, value); } }
        public float verticalNormalizedPosition { get { return Norm(1); } set { SetNorm(1, value); } }
        public Vector2 normalizedPosition { get { return new Vector2(Norm(0), Norm(1)); } set { SetNorm(0, value.x); SetNorm(1, value.y); } }

        // Offset that brings the content back inside the view (Elastic and Clamped).
        private Vector2 Overshoot()
        {
            Rect v, c; Bounds(out v, out c);
            var o = Vector2.zero;
            for (int a = 0; a < 2; a++)
            {
                if (c.size[a] <= v.size[a]) { o[a] = a == 1 ? v.max[a] - c.max[a] : v.min[a] - c.min[a]; continue; }
                if (c.min[a] > v.min[a]) o[a] = v.min[a] - c.min[a];
                else if (c.max[a] < v.max[a]) o[a] = v.max[a] - c.max[a];
            }
            return o;
        }
        private void MoveTo(Vector2 pos)
        {
            if (!horizontal) pos.x = content.anchoredPosition.x;
            if (!vertical) pos.y = content.anchoredPosition.y;
            content.anchoredPosition = pos;
            // Elastic behaves like Clamped here: any overshoot is removed at once, during drags
            // too. Unity lets Elastic content pass the edge with rubber-band resistance and eases
            // it back over the elasticity time.
            if (movementType != MovementType.Unrestricted) { var o = Overshoot(); if (o.sqrMagnitude > 0f) content.anchoredPosition = content.anchoredPosition + o; }
        }
        private Vector2 Local(Vector2 screen) { Vector2 l; RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, screen, null, out l); return l; }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            m_PointerStart = Local(eventData.position); m_ContentStart = content.anchoredPosition; m_Dragging = true;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null) return;
            var before = content.anchoredPosition;
            MoveTo(m_ContentStart + (Local(eventData.position) - m_PointerStart));
            float dt = Time.unscaledDeltaTime;
            if (dt > 0f) velocity = (content.anchoredPosition - before) / dt;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) m_Dragging = false; }
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            var d = data.scrollDelta;
            if (vertical && !horizontal && Mathf.Abs(d.x) > Mathf.Abs(d.y)) d.y = d.x;
            if (horizontal && !vertical && Mathf.Abs(d.y) > Mathf.Abs(d.x)) d.x = d.y;
            var pos = content.anchoredPosition;
            // x is subtracted just like y. Unity flips only the y delta and then adds, so
            // horizontal wheel input moves content the opposite way there.
            pos.x -= d.x * scrollSensitivity; pos.y -= d.y * scrollSensitivity;
            MoveTo(pos);
        }
        public virtual void StopMovement() { velocity = Vector2.zero; }
        protected virtual void LateUpdate()
        {
            if (content == null) return;
            float dt = Time.unscaledDeltaTime;
            if (!m_Dragging && velocity != Vector2.zero)
            {
                if (inertia && dt > 0f)
                {
                    var v = velocity * Mathf.Pow(decelerationRate, dt);
                    if (v.magnitude < 1f) v = Vector2.zero;
                    velocity = v;
                    MoveTo(content.anchoredPosition + v * dt);
                }
                else velocity = Vector2.zero;
            }
            var now = content.anchoredPosition;
            if (!m_HasPrev || now != m_PrevPos)
            {
                bool first = !m_HasPrev; m_PrevPos = now; m_HasPrev = true;
                var n = normalizedPosition;
                if (horizontalScrollbar != null) horizontalScrollbar.SetValueWithoutNotify(n.x);
                if (verticalScrollbar != null) verticalScrollbar.SetValueWithoutNotify(n.y);
                if (!first) onValueChanged.Invoke(n);
            }
        }
        protected override void OnDisable() { m_Dragging = false; velocity = Vector2.zero; }
    }
}
