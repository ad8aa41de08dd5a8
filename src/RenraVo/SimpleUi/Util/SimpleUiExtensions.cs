using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

// Helpers on System and engine types, global so that every file reaches them.
public static class SimpleUiExtensions {
    // Each InvokeIfNotNull says whether there was something to call.
    public static bool InvokeIfNotNull(this Action self) {
        if (self == null) return false;
        self();
        return true;
    }

    public static bool InvokeIfNotNull<T>(this Action<T> self, T a) {
        if (self == null) return false;
        self(a);
        return true;
    }

    public static bool InvokeIfNotNull<T1, T2>(this Action<T1, T2> self, T1 a, T2 b) {
        if (self == null) return false;
        self(a, b);
        return true;
    }

    public static bool InvokeIfNotNull<T1, T2, T3>(this Action<T1, T2, T3> self, T1 a, T2 b, T3 c) {
        if (self == null) return false;
        self(a, b, c);
        return true;
    }

    public static bool InvokeIfNotNull<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> self, T1 a, T2 b, T3 c, T4 d) {
        if (self == null) return false;
        self(a, b, c, d);
        return true;
    }

    // Unix time in milliseconds.
    public static long toUnixTimestamp(this DateTime self) { return new DateTimeOffset(self.ToUniversalTime()).ToUnixTimeMilliseconds(); }

    // The UTC time of a Unix timestamp in milliseconds (the receiver only selects the method).
    public static DateTime NewDateTimeFromUnixTimestamp(this DateTime self, long unixMs) {
        return DateTimeOffset.FromUnixTimeMilliseconds(unixMs).UtcDateTime;
    }

    public static string aEx_toReadableString(this DateTime self) { return self.ToLocalTime().ToString("yyyy-MM-dd HH:mm"); }

    // E.g. "3 days ago (2024-05-01)".
    public static string timeAgoDualString(this DateTime self) {
        var ago = DateTime.UtcNow - self.ToUniversalTime();
        string s;
        if (ago.TotalMinutes < 1) s = "just now";
        else if (ago.TotalHours < 1) s = plural((int)ago.TotalMinutes, "minute") + " ago";
        else if (ago.TotalDays < 1) s = plural((int)ago.TotalHours, "hour") + " ago";
        else if (ago.TotalDays < 30) s = plural((int)ago.TotalDays, "day") + " ago";
        else if (ago.TotalDays < 365) s = plural((int)(ago.TotalDays / 30), "month") + " ago";
        else s = plural((int)(ago.TotalDays / 365), "year") + " ago";
        return s + " (" + self.ToLocalTime().ToString("yyyy-MM-dd") + ")";
    }

    private static string plural(int n, string unit) { return n + " " + unit + (n == 1 ? "" : "s"); }

    public static bool NextBool(this System.Random self) { return self.Next(2) == 1; }

    // A random id of lower-case letters and digits.
    public static string NextId(this System.Random self, int length) {
        const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
        var c = new char[length];
        for (int i = 0; i < length; i++) c[i] = chars[self.Next(chars.Length)];
        return new string(c);
    }

    // The decoded query parameters; the last wins for repeated names.
    public static Dictionary<string, string> getQueryParams(this Uri self) {
        var d = new Dictionary<string, string>();
        foreach (var pair in self.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
            var i = pair.IndexOf('=');
            var k = Uri.UnescapeDataString((i < 0 ? pair : pair.Substring(0, i)).Replace('+', ' '));
            d[k] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
        }
        return d;
    }

    // "Type.Method" of the frame; "" for a missing frame.
    public static string GetMethodV2(this StackFrame self) {
        var m = self == null ? null : self.GetMethod();
        return m == null ? string.Empty : (m.DeclaringType != null ? m.DeclaringType.Name + "." : "") + m.Name;
    }

    // Objects with the tag; none (instead of an error) when the tag is not defined.
    public static GameObject[] aEx_FindGameObjectsWithTagSmart(this string tag) {
        try {
            return GameObject.FindGameObjectsWithTag(tag);
        } catch (Exception) {
            return new GameObject[0];
        }
    }

    // The point distance in front of the camera's center and the world size of the view there.
    public static void calcWorldSpaceCoordsToCenterObject(Camera cam, out Vector3 targetPos, out Vector2 viewSize, float distance) {
        targetPos = cam.transform.position + cam.transform.forward * distance;
        var h = 2f * distance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        viewSize = new Vector2(h * cam.aspect, h);
    }

    // How far from the camera an object of this size, normalized to one unit (as a sheet's longest side is), just fills the vertical field of view.
    public static float calcNormalizedDistCamToBgGivenFOV(Camera cam, float size) {
        return 0.5f / Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
    }
}
