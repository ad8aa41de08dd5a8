using UnityEngine;

/// <summary>
/// Contract for a screen. createUi builds its content under target using factory f. ui is the
/// hosting screen, which the content can use to close itself.
/// </summary>
public interface UiScreen {
	void createUi(RenraVo.SimpleUi.SimpleUiScreen ui, RenraVo.SimpleUi.SimpleUiFactory f, GameObject target);
}
