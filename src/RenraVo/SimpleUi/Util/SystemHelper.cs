using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // Platform and run-mode checks.
    public static class SystemHelper {
        // The last title set; the stand-in's player has no window to show it on.
        public static string windowTitle { get; private set; }

        public static bool isRunningInUnityEditor() { return Application.isEditor; }

        public static bool isExecutingScriptInEditMode(bool logIfSo = false) {
            var editMode = !Application.isPlaying;
            if (editMode && logIfSo) Debug.LogWarning("Script is executed in edit mode");
            return editMode;
        }

        public static bool isAndroid() { return Application.platform == RuntimePlatform.Android; }
        public static bool is_iOS() { return Application.platform == RuntimePlatform.IPhonePlayer; }
        public static bool isMobile() { return isAndroid() || is_iOS(); }

        public static bool isDesktop() {
            switch (Application.platform) {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor:
                    return true;
            }
            return false;
        }

        public static bool isDebugModeEnabled() { return Debug.isDebugBuild; }

        public static void setWindowTitle(string title) { windowTitle = title; }

        public static void setScreenToNeverSleep() { Screen.sleepTimeout = SleepTimeout.NeverSleep; }

        // Registering a URL scheme is a registry step of Windows players; the stand-in never runs there.
        public static bool registerURLCallbackProtocolForWindows(string protocol) { return false; }
    }
}
