using System;
using UnityEngine;

namespace RenraVo.SimpleUi.Util {
    // Hands URLs, mails and files to the system (the desktop's handlers).
    public static class ShareHelper {
        // broadcastEvent: tell listeners (analytics) through the "openUrl" event.
        public static void openUrl(this string url, bool broadcastEvent = true) {
            if (broadcastEvent) EventBus.Broadcast("openUrl", url);
            Application.OpenURL(url);
        }

        public static void sendMail(string address, string subject = null, string body = null) {
            var url = "mailto:" + address;
            if (subject != null || body != null) {
                url += "?subject=" + Uri.EscapeDataString(subject ?? "") + "&body=" + Uri.EscapeDataString(body ?? "");
            }
            Application.OpenURL(url);
        }

        // Without a share sheet on the desktop, the text goes to the clipboard.
        public static void shareUrl(string url, string subject = null, string chooserTitle = null) {
            GUIUtility.systemCopyBuffer = url;
            Debug.Log("Copied to the clipboard: " + url);
        }

        // Like shareUrl: the file's path goes to the clipboard.
        public static void shareFile(FileX file) { shareUrl(file.path); }

        public static bool openFile(FileX file) {
            if (!file.isNotNullAndExists()) {
                Log.e("Cannot open missing file " + file);
                return false;
            }
            Application.OpenURL(new Uri(file.path).AbsoluteUri);
            return true;
        }

        public static bool isOpenWifiSettingsSupported() { return SystemHelper.isAndroid(); }

        public static void openWifiSettings() {
            if (!isOpenWifiSettingsSupported()) {
                Log.e("Wifi settings can only be opened on Android");
                return;
            }
            var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("startActivity", new AndroidJavaObject("android.content.Intent", "android.settings.WIFI_SETTINGS"));
        }
    }
}
