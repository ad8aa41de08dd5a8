/*
 * Shows a shared web view under an action bar and ties its start and stop to a screen's lifecycle.
 * The constructor stores the address, the header title and the close callback. createUi builds the
 * panel and gives the lifecycle listener a start action and a stop action. addCookieListener
 * reacts to cookies reported by that same shared instance.
 */
using UnityEngine;
using System;
using JalmeRia;

namespace UcWebView {
	public class WebViewUI : UiScreen {
		/// <summary>
		/// Holds the latest message passed to the web view's init callback, and stays null until
		/// the first one arrives.
		/// </summary>
		public string status = null;
		private Action OnWebViewClosed = null;
		private string headerName = null;
		private string urlToLoad = null;

		public WebViewUI(Action OnWebViewClosed, string urlToLoad, string headerName) {
			this.headerName = headerName;
			this.urlToLoad = urlToLoad;
			this.OnWebViewClosed = OnWebViewClosed;
			// An address that is not absolute is logged as an error but is still stored and loaded
			// later.
			if(!Rest.isAbsoluteUrl(urlToLoad)) Log.e("WebViewUI - urlToLoad not an absolute url: " + urlToLoad);
		}

		public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target) {
			var webView = WebView.instance();
			var panel = f.newVerticalPanel();
			target.aEx_addChild(panel, false, false);
			var actionbar = panel.aEx_addChild(f.newActionbar(ui, headerName, TextAnchor.MiddleLeft), false, false);
			target.aEx_GetOrAddComponent<RenraVo.SimpleUi.Controls.LifecycleListener>().setup(()=>{
				webView.Init(msg=>{
					status = msg;
				}, false, "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53");
				webView.SetVisibility(true);
				webView.enabled = true;
				// The top margin leaves room for the action bar in scaled pixels: a bar 56 units
				// tall at scale 2 gives a 112-pixel margin, and the int cast drops any fraction.
				float actionbarHeight = actionbar.GetComponent<RectTransform>().rect.height;
				float scale = target.GetComponent<RectTransform>().transform.localScale.y;
				int w = (int)(actionbarHeight * scale);
				webView.SetMargins(0, w, 0, 0);
				Debug.Log("WebViewUI will now load " + urlToLoad);
				webView.LoadURL(urlToLoad);
			}, ()=>{
				webView.SetVisibility(false);
				webView.setEnabled(false);
				// The close callback runs only after the web view's game object has been
				// destroyed.
				webView.aEx_destroyGameObject();
				if(OnWebViewClosed != null) OnWebViewClosed();
			});
		}

		public void addCookieListener(string cookieName, Action onCookieFound){
			// Assigns the callback instead of adding to it, so each call replaces the previous
			// cookie listener.
			WebView.instance().cookieCallback = (cookie)=>{
				if(cookie.name.Equals(cookieName)) onCookieFound();
			};
		}
    }
}
