// Stand-in for the Unity engine: helpers for the player and tests: raise pointer events as the EventSystem would, list the active UI.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace UnityStub
{
    public static class Pointer
    {
        private static PointerEventData s_Down;
        private static EventSystem Es { get { return EventSystem.current; } }
        // Whether a pointer can reach go: active, and no CanvasGroup above it stops raycasts.
        public static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            float a; bool i, b; CanvasGroup.Combined(go, out a, out i, out b);
            return b;
        }
        // What a UI element is covered by: the topmost raycast target at its centre (kept on the screen), when its canvas is in
        // front of the element's in the engine's raycast order (an overlay that blocks input stops the raycast there); else null.
        public static GameObject CoveredBy(GameObject go)
        {
            if (go == null || !(go.transform is RectTransform)) return null;
            var c = CenterOf(go);
            var top = UiTree.HitTest(new Vector2(Mathf.Clamp(c.x, 0, Screen.width - 1), Mathf.Clamp(c.y, 0, Screen.height - 1))).FirstOrDefault();
            return top != null && UiTree.Front(top).CompareTo(UiTree.Front(go)) > 0 ? top : null;
        }
        public static Vector2 CenterOf(GameObject go) { return UiTree.ScreenRect(go).center; }
        private static PointerEventData NewData(GameObject target, Vector2 pos)
        {
            var d = new PointerEventData(Es) { position = pos, button = PointerEventData.InputButton.Left, pointerId = -1 };
            d.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = pos };
            return d;
        }
        public static bool Down(GameObject target) { return Down(target, CenterOf(target)); }
        public static bool Down(GameObject target, Vector2 pos) { return Down(target, pos, new RaycastResult { gameObject = target, screenPosition = pos }); }
        private static bool Down(GameObject target, Vector2 pos, RaycastResult hit)
        {
            if (!Reachable(target) || CoveredBy(target) != null) return false;
            var d = s_Down = NewData(target, pos);
            d.pointerCurrentRaycast = hit;
            EventSystem.pointerOver = target;
            d.pointerEnter = target;
            for (var t = target.transform; t != null; t = t.parent) { ExecuteEvents.Execute(t.gameObject, d, ExecuteEvents.pointerEnterHandler); d.hovered.Add(t.gameObject); }
            d.eligibleForClick = true; d.pressPosition = pos; d.pointerPressRaycast = d.pointerCurrentRaycast;
            // Pressing elsewhere ends the current selection (an input field then ends its edit).
            var sel = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
            if (Es != null && sel != Es.currentSelectedGameObject) Es.SetSelectedGameObject(null, d);
            var pressed = ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            d.pointerPress = pressed; d.rawPointerPress = target;
            d.clickTime = Time.unscaledTime; d.clickCount = 1;
            d.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
            if (d.pointerDrag != null) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.initializePotentialDrag);
            return true;
        }
        public static bool Up(GameObject target) { return Up(target, s_Down != null ? s_Down.position : CenterOf(target)); }
        public static bool Up(GameObject target, Vector2 pos)
        {
            var d = s_Down; s_Down = null;
            if (d == null) return false;
            d.delta = pos - d.position; d.position = pos;
            ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler);
            var clicker = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            bool clicked = false;
            if (d.pointerPress == clicker && d.eligibleForClick && !d.dragging && Reachable(target)) clicked = ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerClickHandler);
            if (d.pointerDrag != null && d.dragging) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.endDragHandler);
            d.eligibleForClick = false; d.pointerPress = null; d.rawPointerPress = null; d.dragging = false; d.pointerDrag = null;
            foreach (var h in d.hovered) ExecuteEvents.Execute(h, d, ExecuteEvents.pointerExitHandler);
            d.pointerEnter = null;
            EventSystem.pointerOver = null;
            return clicked;
        }
        // The scene object at a screen point, as a PhysicsRaycaster sees it: the nearest collider seen by a camera
        // that has one, with the world point of the hit. (UI is not laid out here, so UI is reached by Click.)
        public static RaycastResult RaycastAt(Vector2 pos)
        {
            var best = new RaycastResult { screenPosition = pos, distance = float.MaxValue };
            foreach (var r in UnityEngine.Object.FindObjectsOfType<PhysicsRaycaster>())
            {
                var cam = r.isActiveAndEnabled ? r.GetComponent<Camera>() : null;
                RaycastHit h;
                if (cam != null && cam.isActiveAndEnabled && Physics.Raycast(cam.ScreenPointToRay(pos), out h, cam.farClipPlane) && h.distance < best.distance)
                    best = new RaycastResult { gameObject = h.collider.gameObject, module = r, distance = h.distance, worldPosition = h.point, screenPosition = pos };
            }
            return best;
        }
        // The mouse or a finger at a screen point: Input's mouse follows; pointer events go to what RaycastAt hits;
        // OnMouseDown and OnMouseUp go to the nearest collider under Camera.main, as Unity sends them.
        private static GameObject s_Mouse;
        public static bool PressAt(Vector2 pos)
        {
            InputFeed.SetMouse(pos); InputFeed.MouseButton(0, true);
            var cam = Camera.main; RaycastHit h;
            s_Mouse = cam != null && Physics.Raycast(cam.ScreenPointToRay(pos), out h, cam.farClipPlane) ? h.collider.gameObject : null;
            if (s_Mouse != null) s_Mouse.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
            var hit = RaycastAt(pos);
            return hit.gameObject != null && Down(hit.gameObject, pos, hit);
        }
        public static void MoveTo(Vector2 pos) { InputFeed.SetMouse(pos); }
        public static bool ReleaseAt(Vector2 pos)
        {
            InputFeed.SetMouse(pos); InputFeed.MouseButton(0, false);
            if (s_Mouse != null) s_Mouse.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
            s_Mouse = null;
            return s_Down != null && Up(s_Down.rawPointerPress, pos);
        }
        public static bool TapAt(Vector2 pos) { PressAt(pos); return ReleaseAt(pos); }
        // Down, Up and Click on target: true when a click handler took it.
        public static bool Click(GameObject target) { return Down(target) && Up(target); }
        public static bool Drag(GameObject target, Vector2 from, Vector2 to, int steps)
        {
            if (!Down(target, from)) return false;
            var d = s_Down;
            if (steps < 1) steps = 1;
            if (d.pointerDrag != null)
            {
                // The drag begins where the pointer went down, so handlers move by the whole path.
                ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.beginDragHandler);
                d.dragging = true; d.eligibleForClick = false;
                if (d.pointerPress != d.pointerDrag) { ExecuteEvents.Execute(d.pointerPress, d, ExecuteEvents.pointerUpHandler); d.pointerPress = null; }
            }
            for (int i = 1; i <= steps; i++)
            {
                var p = Vector2.Lerp(from, to, (float)i / steps);
                d.delta = p - d.position; d.position = p;
                d.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = p };
                if (d.pointerDrag != null) ExecuteEvents.Execute(d.pointerDrag, d, ExecuteEvents.dragHandler);
            }
            Up(target, to);
            return true;
        }
        public static bool Scroll(GameObject target, Vector2 delta)
        {
            if (!Reachable(target)) return false;
            var d = NewData(target, CenterOf(target)); d.scrollDelta = delta;
            return ExecuteEvents.ExecuteHierarchy(target, d, ExecuteEvents.scrollHandler) != null;
        }
        // Typing into an input field: focus it (unless the app focused it already), replace its text as typed keys would (validation applies), end the edit.
        public static bool Type(GameObject target, string text)
        {
            var f = target != null ? target.GetComponentInParent<InputField>() : null;
            if (f == null || !f.IsInteractable() || !(f.isFocused || Reachable(f.gameObject))) return false;
            if (!f.isFocused) { Click(f.gameObject); f.ActivateInputField(); }
            if (!f.isFocused) return false;
            f.TypeReplacing(text);
            f.DeactivateInputField();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == f.gameObject) EventSystem.current.SetSelectedGameObject(null);
            return true;
        }
        // Picking option k of a dropdown as a user would (the value changes, the list closes).
        public static bool Choose(GameObject target, int k)
        {
            var dd = target != null ? target.GetComponentInParent<Dropdown>() : null;
            if (dd == null || !Reachable(dd.gameObject) || !dd.IsInteractable() || k < 0 || k >= dd.options.Count) return false;
            dd.value = k; dd.Hide();
            return true;
        }
        // Submit or Cancel (Enter, Escape) on the selected object, else on target.
        public static bool Submit(GameObject target) { return Nav(target, ExecuteEvents.submitHandler); }
        public static bool Cancel(GameObject target) { return Nav(target, ExecuteEvents.cancelHandler); }
        private static bool Nav<T>(GameObject target, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
        {
            var go = Es != null && Es.currentSelectedGameObject != null ? Es.currentSelectedGameObject : target;
            return go != null && ExecuteEvents.Execute(go, new BaseEventData(Es), f);
        }
    }

    public enum UiKind { Text, Button, Input, Toggle, Dropdown, Slider, Scroll, Image, PointerTarget }
    public class UiNode
    {
        public GameObject GameObject; public int Depth; public UiKind Kind;
        public override string ToString() { return new string(' ', Depth * 2) + Kind + " " + UiTree.Describe(this); }
    }

    public static class UiTree
    {
        public static List<Canvas> RootCanvases()
        {
            return UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c != null && c.isActiveAndEnabled && c.isRootCanvas).OrderBy(c => c.sortingOrder).ToList();
        }
        // The active UI in draw order: controls, pointer targets, non-empty texts and images with a picture (those inside a control belong to it).
        public static List<UiNode> List()
        {
            var l = new List<UiNode>();
            foreach (var c in RootCanvases()) Walk(c.transform, 0, false, l);
            return l;
        }
        private static void Walk(Transform t, int depth, bool inControl, List<UiNode> l)
        {
            var go = t.gameObject;
            var cv = go.GetComponent<Canvas>();
            if (!go.activeInHierarchy || (cv != null && !cv.enabled)) return;
            float a; bool i, b; CanvasGroup.Combined(go, out a, out i, out b);
            if (a <= 0f) return;
            UiKind? k = KindOf(go, inControl);
            if (k != null) l.Add(new UiNode { GameObject = go, Depth = depth, Kind = k.Value });
            bool control = inControl || (k != null && k.Value != UiKind.Text && k.Value != UiKind.Image && k.Value != UiKind.Scroll && k.Value != UiKind.PointerTarget);
            for (int n = 0; n < t.childCount; n++) Walk(t.GetChild(n), k != null ? depth + 1 : depth, control, l);
        }
        private static bool On<T>(GameObject go) where T : Behaviour { var c = go.GetComponent<T>(); return c != null && c.enabled; }
        private static UiKind? KindOf(GameObject go, bool inControl)
        {
            if (On<InputField>(go)) return UiKind.Input;
            if (On<Dropdown>(go)) return UiKind.Dropdown;
            if (On<Toggle>(go)) return UiKind.Toggle;
            if (On<Button>(go)) return UiKind.Button;
            if (On<Slider>(go)) return UiKind.Slider;
            if (On<ScrollRect>(go)) return UiKind.Scroll;
            if (go.GetComponents<IPointerClickHandler>().Length + go.GetComponents<IPointerDownHandler>().Length + go.GetComponents<IPointerUpHandler>().Length > 0) return UiKind.PointerTarget;
            if (inControl) return null;
            var tx = go.GetComponent<Text>();
            if (tx != null && tx.enabled && !string.IsNullOrEmpty(tx.text)) return UiKind.Text;
            var im = go.GetComponent<Image>();
            if (im != null && im.enabled && im.overrideSprite != null) return UiKind.Image;
            var ri = go.GetComponent<RawImage>();
            if (ri != null && ri.enabled && ri.texture != null) return UiKind.Image;
            return null;
        }
        private static string Label(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Text>()) if (t.enabled && !string.IsNullOrEmpty(t.text)) return t.text;
            var im = go.GetComponentInChildren<Image>();
            return im != null && im.overrideSprite != null ? "[" + im.overrideSprite.name + "]" : go.name;
        }
        // A line of what the node shows.
        public static string Describe(UiNode n)
        {
            var go = n.GameObject; string s;
            switch (n.Kind)
            {
                case UiKind.Text: s = go.GetComponent<Text>().text; break;
                case UiKind.Input:
                    var f = go.GetComponent<InputField>();
                    s = "\"" + (f.inputType == InputField.InputType.Password ? new string('*', f.text.Length) : f.text) + "\"";
                    var ph = f.placeholder as Text;
                    if (f.text.Length == 0 && ph != null) s += " (" + ph.text + ")";
                    break;
                case UiKind.Toggle: s = (go.GetComponent<Toggle>().isOn ? "[x] " : "[ ] ") + Label(go); break;
                case UiKind.Dropdown:
                    var d = go.GetComponent<Dropdown>();
                    s = string.Join(" | ", d.options.Select((o, j) => (j == d.value ? "*" : "") + o.text)); break;
                case UiKind.Slider: s = go.GetComponent<Slider>().value.ToString("0.##"); break;
                case UiKind.Image:
                    var im = go.GetComponent<Image>();
                    s = im != null && im.overrideSprite != null ? im.overrideSprite.name : go.GetComponent<RawImage>().texture.name; break;
                default: s = Label(go); break;
            }
            var sel = go.GetComponent<Selectable>();
            if (sel != null && !sel.IsInteractable()) s += " (disabled)";
            return s;
        }
        // The node's line as the player prints it: a button also shows its other texts and the sprites of its images (not
        // those of a control inside it, listed on its own), e.g. a list row's status line and status icon; a toggle its other texts.
        public static string Line(UiNode n)
        {
            var s = Describe(n);
            if (n.Kind != UiKind.Button && n.Kind != UiKind.Toggle) return s;
            var go = n.GameObject;
            Func<Component, bool> own = c => c.GetComponentInParent<Selectable>() == go.GetComponent<Selectable>();
            var parts = go.GetComponentsInChildren<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && own(t)).Select(t => t.text)
                .Concat(go.GetComponentsInChildren<Image>().Where(i => n.Kind == UiKind.Button && i.enabled && i.gameObject != go && i.overrideSprite != null && own(i))
                    .Select(i => "[" + i.overrideSprite.name + "]")).ToList();
            parts.Remove(Label(go));
            return parts.Count == 0 ? s : s + " | " + string.Join(" | ", parts);
        }
        // Screen-pixel bounds of a UI object (screen-space canvases).
        public static Rect ScreenRect(GameObject go)
        {
            var rt = go != null ? go.transform as RectTransform : null;
            return rt != null ? rt.ScreenRect() : new Rect(0, 0, 0, 0);
        }
        // The sorting order of the canvas that draws go.
        public static int SortingOrder(GameObject go)
        {
            var sc = go.GetComponentsInParent<Canvas>().FirstOrDefault(x => x.overrideSorting || x.isRootCanvas);
            return sc != null ? sc.sortingOrder : 0;
        }
        // Where go's canvas stands in the engine's raycast order, the larger in front: screen-space overlay canvases before
        // world-space ones, then the higher sorting order, then (world space) the canvas nearer to its camera.
        public static (int, int, float) Front(GameObject go)
        {
            var rt = go.transform as RectTransform;
            var cam = rt != null ? rt.EventCamera() : null;
            if (cam == null) return (1, SortingOrder(go), 0f);
            var root = go.GetComponentInParent<Canvas>().rootCanvas.transform;
            return (0, SortingOrder(go), -Vector3.Dot(root.position - cam.transform.position, cam.transform.forward));
        }
        // Objects under a screen point, topmost first: raycast-target graphics whose rect holds the point (world-space ones
        // in front of their camera), in the engine's raycast order, later drawn first within a canvas.
        public static List<GameObject> HitTest(Vector2 screenPos)
        {
            var hits = new List<KeyValuePair<(int, int, float), GameObject>>();
            foreach (var c in RootCanvases())
                foreach (var g in c.GetComponentsInChildren<Graphic>())
                {
                    if (!g.isActiveAndEnabled || !g.raycastTarget || !Pointer.Reachable(g.gameObject)) continue;
                    var rt = g.rectTransform;
                    if (rt == null || !rt.ScreenRect().Contains(screenPos)) continue;
                    var front = Front(g.gameObject);
                    if (front.Item3 <= 0f) hits.Add(new KeyValuePair<(int, int, float), GameObject>(front, g.gameObject));
                }
            return hits.Select((h, i) => new { h, i }).OrderByDescending(x => x.h.Key).ThenByDescending(x => x.i).Select(x => x.h.Value).ToList();
        }
    }
}
