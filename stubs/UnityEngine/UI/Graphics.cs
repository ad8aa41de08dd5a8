// Stand-in for the Unity engine: UI graphics (Graphic, Text, Image, RawImage, Mask, RectMask2D, Shadow, Outline).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        protected Color m_Color = Color.white;
        protected Material m_Material;
        private UnityAction m_OnDirtyLayout, m_OnDirtyVertices, m_OnDirtyMaterial;
        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering { get { return material; } }
        public virtual Texture mainTexture { get { return null; } }
        public bool raycastTarget { get; set; } = true;
        public int depth { get { return -1; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public CanvasRenderer canvasRenderer { get { var r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); } }
        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetLayoutDirty() { if (m_OnDirtyLayout != null) m_OnDirtyLayout(); }
        public virtual void SetVerticesDirty() { if (m_OnDirtyVertices != null) m_OnDirtyVertices(); }
        public virtual void SetMaterialDirty() { if (m_OnDirtyMaterial != null) m_OnDirtyMaterial(); }
        public void RegisterDirtyLayoutCallback(UnityAction a) { m_OnDirtyLayout += a; }
        public void UnregisterDirtyLayoutCallback(UnityAction a) { m_OnDirtyLayout -= a; }
        public void RegisterDirtyVerticesCallback(UnityAction a) { m_OnDirtyVertices += a; }
        public void UnregisterDirtyVerticesCallback(UnityAction a) { m_OnDirtyVertices -= a; }
        public void RegisterDirtyMaterialCallback(UnityAction a) { m_OnDirtyMaterial += a; }
        public void UnregisterDirtyMaterialCallback(UnityAction a) { m_OnDirtyMaterial -= a; }
        // No animation in the stand-in: the target is applied at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { canvasRenderer.SetColor(targetColor); }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private Font m_Font;
        private int m_FontSize = 14;
        public virtual string text { get { return m_Text; } set { var v = value ?? ""; if (v == m_Text) return; m_Text = v; SetVerticesDirty(); SetLayoutDirty(); } }
        public Font font { get { return m_Font; } set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { if (m_FontSize == value) return; m_FontSize = value; SetVerticesDirty(); SetLayoutDirty(); } }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool alignByGeometry { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public override Texture mainTexture { get { return null; } }
        private string Plain { get { return supportRichText ? System.Text.RegularExpressions.Regex.Replace(m_Text, "<[^>]+>", "") : m_Text; } }
        // Estimates: an average glyph is about 0.55 em wide, a line 1.15 em high.
        public virtual float preferredWidth
        {
            get { float w = 0; foreach (var l in Plain.Split('\n')) w = Math.Max(w, l.Length * m_FontSize * 0.55f); return w; }
        }
        public virtual float preferredHeight
        {
            get
            {
                var s = Plain; int lines = 0;
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                foreach (var l in s.Split('\n'))
                {
                    float lw = l.Length * m_FontSize * 0.55f;
                    lines += horizontalOverflow == HorizontalWrapMode.Wrap && width > 1f ? Math.Max(1, (int)Math.Ceiling(lw / width)) : 1;
                }
                return lines * m_FontSize * 1.15f * lineSpacing;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum OriginHorizontal { Left, Right }
        public enum OriginVertical { Bottom, Top }
        public enum Origin90 { BottomLeft, TopLeft, TopRight, BottomRight }
        public enum Origin180 { Bottom, Left, Top, Right }
        public enum Origin360 { Bottom, Right, Top, Left }
        private Sprite m_Sprite, m_Override;
        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return m_Override != null ? m_Override : m_Sprite; } set { m_Override = value; SetAllDirty(); } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        private float m_Fill = 1f;
        public float fillAmount { get { return m_Fill; } set { m_Fill = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public override Texture mainTexture { get { var s = overrideSprite; return s != null ? s.texture : null; } }
        public override void SetNativeSize()
        {
            var s = overrideSprite; var rt = rectTransform;
            if (s == null || rt == null) return;
            rt.anchorMax = rt.anchorMin; rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture { get { return m_Texture; } }
        public override void SetNativeSize()
        {
            var rt = rectTransform;
            if (m_Texture == null || rt == null) return;
            rt.anchorMax = rt.anchorMin; rt.sizeDelta = new Vector2(m_Texture.width * uvRect.width, m_Texture.height * uvRect.height);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Graphic graphic { get { return GetComponent<Graphic>(); } }
        public virtual bool MaskEnabled() { return IsActive() && graphic != null; }
    }
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic { get { return GetComponent<Graphic>(); } }
    }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }
    public class Outline : Shadow { }
}
