// Stand-in for the native web-view plug-in (UcWebView.WebView): no browser; it records the pages it is asked to load.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UcWebView
{
    public class WebView : MonoBehaviour
    {
        public Action<HTTP.Cookie> cookieCallback;
        public readonly List<string> loadedUrls = new List<string>();
        public string url;
        public bool visible;
        public int[] margins = new int[4];

        public static WebView instance(bool createIfNull = true)
        {
            var v = FindObjectOfType<WebView>();
            if (v == null && createIfNull) v = new GameObject("WebView").AddComponent<WebView>();
            return v;
        }

        public void Init(Action<string> callback, bool transparent, string userAgent) { }

        public void LoadURL(string url) { this.url = url; loadedUrls.Add(url); Debug.Log("WebView loads " + url); }

        public void LoadURL(string url, string cookie) { LoadURL(url); }

        public void SetMargins(int left, int top, int right, int bottom) { margins = new[] { left, top, right, bottom }; }

        public void SetVisibility(bool v) { visible = v; }

        public bool GetVisibility() { return visible; }

        public void clearCookies() { }

        public void EvaluateJS(string js) { }
    }
}
