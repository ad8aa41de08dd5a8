/*
 * Wraps a web view component that is added to the same GameObject. The Obsolete attribute has
 * error set, so any use of this class is a compile error. The first displayWebpage call creates
 * the view, so the callback and margins passed then are the ones applied at creation, and later
 * calls only load a URL. The other methods do nothing, or report not visible, until a view exists.
 * closeWebpage destroys the view so that the next display builds a new one.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace Obsolete {
	[Obsolete("Use WebView instead",true)]
	public class OldViewWrapper : MonoBehaviour {

		public bool displayOnStart;
		public string url = "http://www.google.de";
		public bool transparent;

		UcWebView.WebView webView;

		/// <summary>
		/// Delegates to the shared Singleton helper and passes createIfNull through.
		/// </summary>
		public static OldViewWrapper instance(bool createIfNull) {
			return Singleton.instance<OldViewWrapper>(createIfNull);
		}

		void Start() {
			if (displayOnStart && !string.IsNullOrEmpty(url)) {
				displayWebpage (url);
			}
		}

		public void displayWebpage(Action<string> callback = null, int marginLeft = 0, int marginTop=0, int marginRight=0, int marginBottom=0) {
			displayWebpage (url, string.Empty, callback, marginLeft, marginTop, marginRight, marginBottom);
		}

		public void displayWebpage(string url, string cookie="", Action<string> callback = null, int marginLeft = 0, int marginTop=0, int marginRight=0, int marginBottom=0) {
			if (webView == null) {
				initWebView (callback, marginLeft, marginTop, marginRight, marginBottom);
			}
			// An empty cookie selects the load call that takes only the URL.
			if (string.IsNullOrEmpty (cookie)) {
				webView.LoadURL (url);
			} else {
				webView.LoadURL (url, cookie);
			}
		}

		void initWebView(Action<string> callback = null, int marginLeft = 0, int marginTop=0, int marginRight=0, int marginBottom=0) {
			//setup
			webView = gameObject.AddComponent<UcWebView.WebView> ();
			webView.Init (callback, transparent, "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53");
			webView.SetMargins (marginLeft, marginTop, marginRight, marginBottom);
			webView.SetVisibility (true);
		}

		public void clearCookies () {
			if (webView == null) {
				return;
			}
			webView.clearCookies ();
		}

		public void evaluateJS(string js) {
			if (webView == null) {
				return;
			}
			webView.EvaluateJS (js);
		}
			

		public void setMargins(int marginLeft, int marginTop, int marginRight, int marginBottom) {
			if (webView == null) {
				return;
			}
			webView.SetMargins (marginLeft, marginTop, marginRight, marginBottom);
		}

		public void setVisiblity(bool visibility) {
			if (webView == null) {
				return;
			}
			webView.SetVisibility (visibility);
		}
			
		public bool getVisibility() {
			if (webView == null) {
				return false;
			}
			return webView.GetVisibility ();
		}
			
		public void closeWebpage () {
			// Clearing the field lets displayWebpage create the view again on its next call.
			Destroy (GetComponent<UcWebView.WebView> ());
			webView = null;
		}

	}
}
