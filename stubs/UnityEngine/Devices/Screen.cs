// Stand-in for the Unity engine: the screen, the device's system info, screenshots and Android's Java bridge (plain).
using System;

namespace UnityEngine
{
    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

    public static class Screen
    {
        // Landscape desktop screen; the player and tests may change it (SetResolution).
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get; set; } = 160f;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed values, while Unity reports the real device.
        /// </summary>
        public static int systemMemorySize { get { return 16000; } }
        public static string deviceModel { get { return "Stub Desktop"; } }
        public static bool supportsGyroscope { get; set; }
    }

    /// <summary>
    /// Does nothing and returns default values, while Unity's class creates and calls a Java object
    /// through JNI.
    /// </summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class ScreenCapture
    {
        // Writes a blank PNG of the screen size; a bare file name goes under persistentDataPath.
        public static void CaptureScreenshot(string filename)
        {
            string path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            var t = new Texture2D(Screen.width, Screen.height);
            var px = t.GetPixels32();
            // The image is always opaque black, while Unity captures the rendered frame.
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(0, 0, 0, 255);
            t.SetPixels32(px);
            System.IO.File.WriteAllBytes(path, t.EncodeToPNG());
        }
    }
}
