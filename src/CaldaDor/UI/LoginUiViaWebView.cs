/*
 * Shows a web page in the shared web view below an action bar titled with the given header, and
 * reports status messages and a chosen cookie back to the caller. createUi builds the panel and
 * defers the top margin to the next update. It then installs a cancel handler that hides and
 * disables the view and calls the close callback, and finally initializes, shows and loads the
 * URL.
 */
using System;
using RenraVo.SimpleUi;
using UcWebView;
using UnityEngine;

namespace CaldaDor.UI {
	/// <summary>
	/// Passing true to Obsolete turns any use of this class into a compile error.
	/// </summary>
	[Obsolete("Use WebViewUI instead", true)]
	public class LoginUiViaWebView : UiScreen {

		private WebView webView;

		public String status;

		private Action OnWebViewClosed;
		private String headerName;
		private string loadUrl;

		public LoginUiViaWebView(Action OnWebViewClosed, string loadUrlAddr, String headerName) {
			this.headerName = headerName;
			this.loadUrl = loadUrlAddr;
			this.OnWebViewClosed = OnWebViewClosed;

			this.webView = WebView.instance();
		}


		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			var menu = f.newVerticalPanel();
			target.aEx_addChild(menu, false);

			//actionbar
			var actionbar = menu.aEx_addChild(f.newActionbar(ui, headerName, TextAnchor.MiddleLeft), false);

			//set the webview margin so the actionbar is visible
			MonoCommandFactory.execOnNextUpdate(actionbar, delegate () {
				// The action bar's height is read one update later, after layout has sized it, and
				// then scaled; for example, a height of 100 at a y scale of 0.5 gives a top margin
				// of 50, with the fraction truncated.
				float actionbarHeight = actionbar.GetComponent<RectTransform>().rect.height;
				float scaleFactor = target.GetComponent<RectTransform>().transform.localScale.y;
				int scaleFactor2 = (int)(actionbarHeight * scaleFactor);
				webView.SetMargins(0, scaleFactor2, 0, 0);
			});

			target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = delegate () {
				webView.SetVisibility(false);
				webView.setEnabled(false);

				//notify someone
				if (OnWebViewClosed != null) {
					OnWebViewClosed();
				}
				return true;
			};

			this.webView.Init(delegate (String msg) {
				// Holds the most recent message passed to the Init callback.
				this.status = msg;
			}, false, "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53");

			this.webView.SetVisibility(true);
			this.webView.enabled = true;

			this.webView.LoadURL(loadUrl);
		}

		/// <summary>
		/// Add a listener for a given cookie name
		/// </summary>
		/// <param name="cookieName">Cookie name.</param>
		public void addCookieListener(String cookieName, Action onCookieFound) {
			// Assigning the callback replaces any earlier listener, so only the last cookie name
			// passed here is watched. onCookieFound runs for each matching cookie reported.
			webView.cookieCallback = delegate (HTTP.Cookie cookie) {
				if (cookie.name.Equals(cookieName)) {
					onCookieFound();
				}
			};
		}
	}
}
