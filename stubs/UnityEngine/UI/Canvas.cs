// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer, Font and the text enums.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        private RenderMode m_RenderMode;
        // Switched to world space, a root canvas keeps the size it had on the screen (as Unity does).
        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set
            {
                var rt = transform as RectTransform;
                if (value == RenderMode.WorldSpace && m_RenderMode != RenderMode.WorldSpace && isRootCanvas && rt != null) { var r = rt.rect; m_RenderMode = value; rt.sizeDelta = new Vector2(r.width, r.height); }
                else m_RenderMode = value;
            }
        }
        public Camera worldCamera { get; set; }
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        private float m_Scale = 1f;
        public float scaleFactor
        {
            get { var s = GetComponent<UnityEngine.UI.CanvasScaler>(); return s != null && s.enabled && isRootCanvas ? s.CurrentScale() : m_Scale; }
            set { m_Scale = value > 0f ? value : 1f; }
        }
        public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
        public Canvas rootCanvas
        {
            get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; } return r; }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        // Walks this object and its parents' groups as Unity combines them.
        internal static void Combined(GameObject go, out float alpha, out bool interactable, out bool blocks)
        {
            alpha = 1f; interactable = true; blocks = true;
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    alpha *= g.alpha; interactable &= g.interactable; blocks &= g.blocksRaycasts;
                    if (g.ignoreParentGroups) stop = true;
                }
                if (stop) break;
            }
        }
    }

    /// <summary>
    /// Color and alpha are only stored and read back here, and nothing is ever drawn, unlike
    /// Unity's CanvasRenderer, which renders the UI geometry.
    /// </summary>
    public class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private float m_Alpha = 1f;
        public void SetColor(Color c) { m_Color = c; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float a) { m_Alpha = a; }
        public float GetAlpha() { return m_Alpha; }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }
}
