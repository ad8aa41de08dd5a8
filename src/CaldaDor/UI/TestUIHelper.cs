/*
 * Sets up the shared factory's colours and then shows a download screen for a placeholder project
 * on the main screen. getMainScreen finds or creates the "MainScreen" singleton object and returns
 * its SimpleUiScreen.
 */
using UcAfterLife;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;

namespace CaldaDor.UI {

	public class TestUIHelper : MonoBehaviour {

		public TestUIHelper() {

		}

		private void OnEnable() {

			setupColorPalette();

			//update the default UI
			var p = new Project();
			p.name = "Test Project";
			
			getMainScreen().show(new DownloadUIScreenV2(p, null, null));
		}

		public static SimpleUiScreen getMainScreen() {
			GameObject bgMain = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
			return bgMain.aEx_GetOrAddComponent<SimpleUiScreen>();
		}

		private static void setupColorPalette() {

			// These colours go on the singleton factory, so every screen built with it afterwards
			// uses them.
			SimpleUiFactory suiF = Singleton.instance<SimpleUiFactory>();
			suiF.colorPrimary = ZenteRioColors.toolbar;
			suiF.colorAccent = ZenteRioColors.yellow;
			suiF.colorButtonBg = ZenteRioColors.yellow;
			suiF.colorButtonText = ZenteRioColors.bgColor;
			suiF.colorBg = ZenteRioColors.bgColor;

			suiF.colorTextPrimary = Color.white;

			// ** Menu UI
			suiF.elemShadowCount = 0;
		}
	}
}
