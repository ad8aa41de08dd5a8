/*
 * Scene entry for the tree test: OnEnable sets the shared factory's colours, then shows TreeUI on
 * a singleton MainScreen object whose SimpleUiScreen getMainScreen reuses or adds.
 */
using CaldaDor;
using RenraVo.SimpleUi;
using UnityEngine;

/// <summary> This is the root for the TreeUi </summary>
public class TreeUITest : MonoBehaviour {
	void OnEnable() {
		// Colours go on the shared factory before TreeUI is built, so its widgets use them.
		setupColorPalette();

		getMainScreen().show(new TreeUI());
	}

	public static SimpleUiScreen getMainScreen() {
		var go = Singleton.aEx_GetOrAddGOSingleton("MainScreen");
		return go.aEx_GetOrAddComponent<SimpleUiScreen>();
	}

	static void setupColorPalette() {
		var f = Singleton.instance<SimpleUiFactory>();
		f.colorPrimary = ZenteRioColors.toolbar;
		f.colorAccent = ZenteRioColors.yellow;
		f.colorButtonBg = ZenteRioColors.yellow;
		f.colorButtonText = ZenteRioColors.bgColor;
		f.colorBg = ZenteRioColors.bgColor;
		f.colorTextPrimary = Color.white;
		f.elemShadowCount = 0;
	}
}
