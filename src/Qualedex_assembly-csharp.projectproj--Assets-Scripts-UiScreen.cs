using UnityEngine;

/// <summary>
/// Contract for a screen. createUi builds its content under target using factory f. ui is the
/// hosting screen, which the content can use to close itself.
/// </summary>
public interface UiScreen {
	void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target);
}

public static class UiScreenExtensions {
	// The name used in logs and analytics: the class name, or for a UiModifier the class that
	// built it.
	public static string getScreenName(this UiScreen screen) {
		if (screen == null) {
			return "null";
		}
		return screen is RenraVo.SimpleUi.UiModifier ? screen.ToString() : screen.GetType().Name;
	}
}
