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
        private UnityAction m_OnDirtyLayout;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        // Without its own material a graphic uses the UI's shared default material.
        private static Material s_Default;
        public virtual Material material { get { if ((object)m_Material != null) return m_Material; if (s_Default == null) s_Default = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }; return s_Default; } set { m_Material = value; } }
        /// <summary>
        /// Returns null here; Unity's Graphic gives a built-in white texture when nothing else
        /// supplies one.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer { get { var r = GetComponent<CanvasRenderer>(); return r != null ? r : gameObject.AddComponent<CanvasRenderer>(); } }
        /// <summary>
        /// This only runs the registered callbacks. Unity's version also checks that the graphic is
        /// active and queues its rect for a layout rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { if (m_OnDirtyLayout != null) m_OnDirtyLayout(); }
        public void RegisterDirtyLayoutCallback(UnityAction a) { m_OnDirtyLayout += a; }
        public void UnregisterDirtyLayoutCallback(UnityAction a) { m_OnDirtyLayout -= a; }
        // No animation in the stand-in: the target is applied at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { canvasRenderer.SetColor(targetColor); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private Font m_Font;
        private int m_FontSize = 14;
        public virtual string text { get { return m_Text; } set { var v = value ?? ""; if (v == m_Text) return; m_Text = v; SetLayoutDirty(); } }
        public Font font { get { return m_Font; } set { if (m_Font == value) return; m_Font = value; SetLayoutDirty(); } }
        public int fontSize { get { return m_FontSize; } set { if (m_FontSize == value) return; m_FontSize = value; SetLayoutDirty(); } }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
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
        private Sprite m_Sprite, m_Override;
        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetLayoutDirty(); } }
        public Sprite overrideSprite { get { return m_Override != null ? m_Override : m_Sprite; } set { m_Override = value; SetLayoutDirty(); } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        private float m_Fill = 1f;
        public float fillAmount { get { return m_Fill; } set { m_Fill = Mathf.Clamp01(value); } }
        /// <summary>
        /// With no sprite this gives null, while Unity's Image falls back to its material's texture
        /// or the white texture.
        /// </summary>
        public override Texture mainTexture { get { var s = overrideSprite; return s != null ? s.texture : null; } }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetLayoutDirty(); } }
        public override Texture mainTexture { get { return m_Texture; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }

    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
    public class Outline : Shadow { }
}
