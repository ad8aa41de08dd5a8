// Stand-in for the UI plug-ins UIEffect (shadow and blur settings, nothing drawn) and Keijiro's VJUI Knob (a rotary value control).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIEffect : MonoBehaviour
{
    public enum ShadowMode { None, Shadow, Outline }
    public enum BlurMode { None, Medium }

    public ShadowMode shadowMode;
    public Color shadowColor = Color.black;
    public BlurMode blurMode;
    public float shadowBlur;
    public Vector2 effectDistance = new Vector2(1, -1);
}

namespace VJUI
{
    // Value 0..1; dragging up or right turns it up.
    public class Knob : Selectable, IDragHandler
    {
        float m_Value;
        public Graphic graphic;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float value
        {
            get { return m_Value; }
            set
            {
                value = Mathf.Clamp01(value);
                if (value == m_Value) return;
                m_Value = value;
                if (onValueChanged != null) onValueChanged.Invoke(value);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (IsInteractable()) value += (eventData.delta.x + eventData.delta.y) / 200f;
        }
    }
}

namespace Reign
{
    public enum FolderLocations { Pictures }

    public delegate void StreamLoadedCallbackMethod(System.IO.Stream stream, bool succeeded);

    // No picture gallery on the desktop player: the dialog answers "nothing picked" on the next frame.
    public static class StreamManager
    {
        public static void LoadFileDialog(FolderLocations folder, string[] fileTypes, StreamLoadedCallbackMethod callback)
        {
            UnityStub.Engine.RunOnMainThread(() => callback(null, false));
        }
    }
}
