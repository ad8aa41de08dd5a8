/*
 * Manual test screen whose button opens a login web view and closes the screen when a session
 * cookie appears.
 */
using UnityEngine;

namespace UcWebView.Tests {
	[RequireComponent(typeof(RenraVo.SimpleUi.SimpleUiScreen))]
	public class WebViewTests : MonoBehaviour, UiScreen {

		public WebViewTests () {}

		public void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target){
			GameObject rootPanel = f.newDefaultVerticalContainer(target);
			rootPanel.aEx_addChild(f.newButton("Show login", (x)=>{
				WebViewUI web = new WebViewUI(onWebViewClosed, "app.example/login", "Login");
				// Set before ui.show, so cookies reported after the page starts loading are
				// already watched.
				web.addCookieListener("JSESSIONID", ()=>{
					Debug.LogError("Now logged in");
					ui.saveAndCloseScreen();
				});
				ui.show(web);
			}));
		}

		void onWebViewClosed(){
			Debug.LogError("onWebViewClosed");
		}
	}
}
