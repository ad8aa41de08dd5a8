// Stand-in for the Unity engine: the immediate-mode GUI (labels kept for the player), the clipboard and the text editor.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public static class GUI
    {
        // The last text drawn at each place, for the player to show.
        public static readonly Dictionary<Rect, string> labels = new Dictionary<Rect, string>();
        public static void Label(Rect position, string text) { Label(position, text, null); }
        public static void Label(Rect position, string text, GUIStyle style) { lock (labels) labels[position] = text; }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text { get; set; } = "";
        public void Paste() { text = GUIUtility.systemCopyBuffer ?? ""; }
        public void Copy() { GUIUtility.systemCopyBuffer = text; }
    }
}
