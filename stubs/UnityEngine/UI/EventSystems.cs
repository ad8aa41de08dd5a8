// Stand-in for the Unity engine: the event system (UnityEngine.EventSystems): event data, handler interfaces, ExecuteEvents.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public GameObject selectedObject { get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; } set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value); } }
    }
    public class AxisEventData : BaseEventData { public AxisEventData(EventSystem es) : base(es) { } }
    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance, index;
        public Vector3 worldPosition;
        public Vector2 screenPosition;
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem es) : base(es) { }
        public GameObject pointerEnter, pointerPress, rawPointerPress, pointerDrag;
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick, dragging;
        public int pointerId, clickCount;
        public float clickTime;
        public Vector2 position, delta, pressPosition, scrollDelta;
        public InputButton button;
        public Vector3 worldPosition { get { return pointerCurrentRaycast.worldPosition; } }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Scroll, UpdateSelected, Select, Deselect, Move, InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler,
        IUpdateSelectedHandler, ISelectHandler, IDeselectHandler, IMoveHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable] public class Entry { public EventTriggerType eventID = EventTriggerType.PointerClick; public TriggerEvent callback = new TriggerEvent(); }
        private List<Entry> m_Delegates;
        public List<Entry> triggers { get { if (m_Delegates == null) m_Delegates = new List<Entry>(); return m_Delegates; } set { m_Delegates = value; } }
        private void Fire(EventTriggerType id, BaseEventData d)
        {
            if (m_Delegates == null) return;
            foreach (var e in m_Delegates.ToArray()) if (e.eventID == id && e.callback != null) e.callback.Invoke(d);
        }
        public virtual void OnPointerEnter(PointerEventData d) { Fire(EventTriggerType.PointerEnter, d); }
        public virtual void OnPointerExit(PointerEventData d) { Fire(EventTriggerType.PointerExit, d); }
        public virtual void OnPointerDown(PointerEventData d) { Fire(EventTriggerType.PointerDown, d); }
        public virtual void OnPointerUp(PointerEventData d) { Fire(EventTriggerType.PointerUp, d); }
        public virtual void OnPointerClick(PointerEventData d) { Fire(EventTriggerType.PointerClick, d); }
        public virtual void OnInitializePotentialDrag(PointerEventData d) { Fire(EventTriggerType.InitializePotentialDrag, d); }
        public virtual void OnBeginDrag(PointerEventData d) { Fire(EventTriggerType.BeginDrag, d); }
        public virtual void OnDrag(PointerEventData d) { Fire(EventTriggerType.Drag, d); }
        public virtual void OnEndDrag(PointerEventData d) { Fire(EventTriggerType.EndDrag, d); }
        public virtual void OnScroll(PointerEventData d) { Fire(EventTriggerType.Scroll, d); }
        public virtual void OnUpdateSelected(BaseEventData d) { Fire(EventTriggerType.UpdateSelected, d); }
        public virtual void OnSelect(BaseEventData d) { Fire(EventTriggerType.Select, d); }
        public virtual void OnDeselect(BaseEventData d) { Fire(EventTriggerType.Deselect, d); }
        public virtual void OnMove(AxisEventData d) { Fire(EventTriggerType.Move, d); }
        public virtual void OnSubmit(BaseEventData d) { Fire(EventTriggerType.Submit, d); }
        public virtual void OnCancel(BaseEventData d) { Fire(EventTriggerType.Cancel, d); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, d) => h.OnPointerEnter((PointerEventData)d); } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, d) => h.OnPointerExit((PointerEventData)d); } }
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return (h, d) => h.OnPointerDown((PointerEventData)d); } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return (h, d) => h.OnPointerUp((PointerEventData)d); } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick((PointerEventData)d); } }
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get { return (h, d) => h.OnInitializePotentialDrag((PointerEventData)d); } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, d) => h.OnBeginDrag((PointerEventData)d); } }
        public static EventFunction<IDragHandler> dragHandler { get { return (h, d) => h.OnDrag((PointerEventData)d); } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, d) => h.OnEndDrag((PointerEventData)d); } }
        public static EventFunction<IScrollHandler> scrollHandler { get { return (h, d) => h.OnScroll((PointerEventData)d); } }
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get { return (h, d) => h.OnUpdateSelected(d); } }
        public static EventFunction<ISelectHandler> selectHandler { get { return (h, d) => h.OnSelect(d); } }
        public static EventFunction<IDeselectHandler> deselectHandler { get { return (h, d) => h.OnDeselect(d); } }
        public static EventFunction<IMoveHandler> moveHandler { get { return (h, d) => h.OnMove((AxisEventData)d); } }
        public static EventFunction<ISubmitHandler> submitHandler { get { return (h, d) => h.OnSubmit(d); } }
        public static EventFunction<ICancelHandler> cancelHandler { get { return (h, d) => h.OnCancel(d); } }

        private static void Handlers<T>(GameObject go, List<T> into) where T : IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is T)) continue;
                var b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                into.Add((T)(object)c);
            }
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { var l = new List<T>(); Handlers(go, l); return l.Count > 0; }
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var l = new List<T>(); Handlers(target, l);
            foreach (var h in l)
            {
                try { functor(h, eventData); } catch (Exception e) { Debug.LogException(e); }
            }
            return l.Count > 0;
        }
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }

    /// <summary>
    /// These raycaster and input-module classes have empty bodies: unlike Unity's, they cast no
    /// rays and read no input, so hits and events reach the UI only through the calls in this file.
    /// </summary>
    public abstract class BaseRaycaster : UIBehaviour { }
    public class PhysicsRaycaster : BaseRaycaster { }
    public abstract class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private static EventSystem s_Current;
        public static EventSystem current
        {
            get { if (s_Current == null) s_Current = systems.Find(s => s != null && s.isActiveAndEnabled); return s_Current; }
            set { s_Current = value; }
        }
        private GameObject m_Selected;
        public GameObject currentSelectedGameObject { get { return m_Selected; } }
        public bool alreadySelecting { get; private set; }
        // The pointer the player or a test last moved over a UI object (set by UnityStub.Pointer).
        internal static GameObject pointerOver;
        protected override void OnEnable() { systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); if (s_Current == this) s_Current = null; }
        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call made while a selection change is still running returns without any
            // message; Unity logs an error in that case.
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            try
            {
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }
        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }
        /// <summary>
        /// The pointerId argument is ignored and the answer rests only on the static pointerOver
        /// object; Unity asks the current input module about that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) { return pointerOver != null && pointerOver.activeInHierarchy; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            int i = 0;
            // Hits come from UnityStub.UiTree.HitTest in the order it yields them, with only the
            // object, screen position and index filled in. Unlike Unity, no raycaster is asked and
            // nothing is sorted, and module and distance keep their defaults.
            foreach (var hit in UnityStub.UiTree.HitTest(eventData.position)) raycastResults.Add(new RaycastResult { gameObject = hit, screenPosition = eventData.position, index = i++ });
        }
    }
}
