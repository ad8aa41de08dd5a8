// Stand-in for the Unity engine: RectTransform (rect from the parent's rect, anchors, size and pivot) and RectTransformUtility.
using System;
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_Pivot = new Vector2(0.5f, 0.5f);
        private Vector2 m_Pos, m_Size = new Vector2(100f, 100f);
        private Vector3 m_Pushed;
        private bool m_HasPushed;

        public Vector2 anchorMin { get { return m_AnchorMin; } set { Pull(); m_AnchorMin = value; Push(); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Pull(); m_AnchorMax = value; Push(); } }
        public Vector2 pivot { get { return m_Pivot; } set { Pull(); m_Pivot = value; Push(); } }
        public Vector2 sizeDelta { get { return m_Size; } set { Pull(); m_Size = value; Push(); } }
        public Vector2 anchoredPosition { get { Pull(); return m_Pos; } set { Pull(); m_Pos = value; Push(); } }
        public Vector3 anchoredPosition3D
        {
            get { Pull(); return new Vector3(m_Pos.x, m_Pos.y, localPosition.z); }
            set { Pull(); m_Pos = new Vector2(value.x, value.y); Push(value.z); }
        }
        public Vector2 offsetMin
        {
            get { Pull(); return m_Pos - Vector2.Scale(m_Size, m_Pivot); }
            set { var d = value - offsetMin; sizeDelta = m_Size - d; anchoredPosition = m_Pos + Vector2.Scale(d, Vector2.one - m_Pivot); }
        }
        public Vector2 offsetMax
        {
            get { Pull(); return m_Pos + Vector2.Scale(m_Size, Vector2.one - m_Pivot); }
            set { var d = value - offsetMax; sizeDelta = m_Size + d; anchoredPosition = m_Pos + Vector2.Scale(d, m_Pivot); }
        }
        public Rect rect
        {
            get { var s = Size(); return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y); }
        }

        private RectTransform ParentRT { get { return parent as RectTransform; } }
        private Canvas RootCanvasHere
        {
            get { var c = GetComponent<Canvas>(); return c != null && c.isRootCanvas ? c : null; }
        }
        private Vector2 Size()
        {
            var c = RootCanvasHere;
            if (c != null && c.renderMode != RenderMode.WorldSpace) { float f = c.scaleFactor; return new Vector2(Screen.width / f, Screen.height / f); }
            var p = ParentRT;
            if (p == null) return m_Size;
            var ps = p.Size();
            return new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_Size.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_Size.y);
        }
        // Local position of the anchor reference point in the parent's space.
        private Vector2 AnchorRef()
        {
            var p = ParentRT;
            if (p == null) return Vector2.zero;
            var pr = p.rect;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x, ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }
        // Take a localPosition set from outside as the new anchored position.
        private void Pull()
        {
            var lp = localPosition;
            if (m_HasPushed && lp == m_Pushed) return;
            if (m_HasPushed || RootCanvasHere == null) m_Pos = (Vector2)lp - AnchorRef();
            m_Pushed = lp; m_HasPushed = true;
        }
        private void Push() { Push(localPosition.z); }
        private void Push(float z)
        {
            var c = RootCanvasHere;
            Vector3 lp;
            if (c != null && c.renderMode != RenderMode.WorldSpace)
            {
                float f = c.scaleFactor;
                lp = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                localScale = new Vector3(f, f, f);
                if (c.renderMode == RenderMode.ScreenSpaceOverlay) localRotation = Quaternion.identity;
            }
            else { var a = AnchorRef(); lp = new Vector3(a.x + m_Pos.x, a.y + m_Pos.y, z); }
            localPosition = lp; m_Pushed = lp; m_HasPushed = true;
        }
        // Brings localPosition (and this chain's parents) up to date after sizes changed.
        internal void Sync() { var p = ParentRT; if (p != null) p.Sync(); Pull(); Push(); }
        public void ForceUpdateRectTransforms() { SyncDown(); }
        internal void SyncDown()
        {
            Pull(); Push();
            for (int i = 0; i < childCount; i++) { var c = GetChild(i) as RectTransform; if (c != null) c.SyncDown(); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis; var p = ParentRT;
            float ps = p == null ? 0f : p.rect.size[i];
            var s = m_Size; s[i] = size - ps * (m_AnchorMax[i] - m_AnchorMin[i]); sizeDelta = s;
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            // There is no array check: a null or shorter-than-four array throws here, while Unity
            // logs an error and returns.
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f); corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f); corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Sync(); GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
        // Bounds of this rect in screen pixels: on a screen-space overlay canvas world xy are pixels; a world-space canvas is seen through its camera.
        internal Rect ScreenRect()
        {
            var c = new Vector3[4]; GetWorldCorners(c);
            var cam = EventCamera();
            if (cam != null) for (int i = 0; i < 4; i++) c[i] = cam.WorldToScreenPoint(c[i]);
            float x0 = Mathf.Min(Mathf.Min(c[0].x, c[1].x), Mathf.Min(c[2].x, c[3].x)), x1 = Mathf.Max(Mathf.Max(c[0].x, c[1].x), Mathf.Max(c[2].x, c[3].x));
            float y0 = Mathf.Min(Mathf.Min(c[0].y, c[1].y), Mathf.Min(c[2].y, c[3].y)), y1 = Mathf.Max(Mathf.Max(c[0].y, c[1].y), Mathf.Max(c[2].y, c[3].y));
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }
        // The camera that sees this rect's canvas (its world camera, else the main one); null on a screen-space overlay canvas.
        internal Camera EventCamera()
        {
            var cv = GetComponentInParent<Canvas>();
            if (cv == null || cv.rootCanvas.renderMode != RenderMode.WorldSpace) return null;
            return cv.rootCanvas.worldCamera != null ? cv.rootCanvas.worldCamera : Camera.main;
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            var p = cam.WorldToScreenPoint(worldPoint); return new Vector2(p.x, p.y);
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            rect.Sync();
            var origin = rect.TransformPoint(Vector3.zero);
            // With no camera the point just takes the origin's z, so it lies on the rect only if
            // the rect faces the screen. Unity casts a ray along the forward axis onto the rect's
            // plane, which also works for tilted rects.
            if (cam == null) { worldPoint = new Vector3(screenPoint.x, screenPoint.y, origin.z); return true; }
            var ray = cam.ScreenPointToRay(screenPoint);
            var n = rect.rotation * Vector3.back;
            float den = Vector3.Dot(ray.direction, n);
            if (Mathf.Abs(den) < 1e-6f) return false;
            float t = Vector3.Dot(origin - ray.origin, n) / den;
            if (t < 0f) return false;
            worldPoint = ray.GetPoint(t); return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 w;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out w)) return false;
            localPoint = rect.InverseTransformPoint(w); return true;
        }
    }
}
