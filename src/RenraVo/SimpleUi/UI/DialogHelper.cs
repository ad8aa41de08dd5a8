/*
 * Shows question, info, warning and error dialog boxes. Each public method builds a DialogBoxUi
 * with its type and button texts. createGameObjectAndShowUi then picks a host game object named
 * "UiDialog", either a child of parentGO or a global singleton. showDialogInWorldSpace mounts the
 * dialog on that host through a SimpleUiScreen. Because the host is reused, that method first
 * strips the earlier placer and screen components, can pin the dialog to a scene object, and adds
 * a FadeInViaAlpha to the shown UI.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;

namespace RenraVo.SimpleUi.UI
{
	[Obsolete("Use DialogBoxOverlay instead")]
	public static class DialogHelper
	{
		public static void showQuestion(string title, string text, Action okClickedCallback, string cancelButtonText = "Cancel", string closeButtonText = "Ok", GameObject parentGO = null, bool blockUserInput = true, Action cancelClickedCallback = null, GameObject goToAttachUiTo = null)
		{
			// Only the question type gets an ok callback, and cancelButtonText and closeButtonText
			// fill its two button text slots.
			var d = new DialogBoxUi(title, text, okClickedCallback, DialogBoxUi.DialogType.question, cancelButtonText, closeButtonText, blockUserInput, cancelClickedCallback);
			createGameObjectAndShowUi(d, parentGO, goToAttachUiTo);
		}

		public static void showInfo(string title, string text, string closeButtonText = "Close", GameObject parentGO = null, bool blockUserInput = true, Action closeClickedCallback = null, GameObject goToAttachUiTo = null)
		{
			// The close text goes into the first button text slot and the second slot is left
			// empty.
			var dialogUi = new DialogBoxUi(title, text, null, DialogBoxUi.DialogType.info, closeButtonText, string.Empty, blockUserInput, closeClickedCallback);
			createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
		}

		public static void showWarning(string title, string text, string closeButtonText = "Close", GameObject parentGO = null, bool blockUserInput = true, Action closeClickedCallback = null, GameObject goToAttachUiTo = null)
		{
			var dialogUi = new DialogBoxUi(title, text, null, DialogBoxUi.DialogType.warning, closeButtonText, string.Empty, blockUserInput, closeClickedCallback);
			createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
		}

		public static void showError(string title, string text, string closeButtonText = "Close", GameObject parentGO = null, bool blockUserInput = true, Action closeClickedCallback = null, GameObject goToAttachUiTo = null)
		{
			var dialogUi = new DialogBoxUi(title, text, null, DialogBoxUi.DialogType.error, closeButtonText, string.Empty, blockUserInput, closeClickedCallback);
			createGameObjectAndShowUi(dialogUi, parentGO, goToAttachUiTo);
		}

		private static void createGameObjectAndShowUi(DialogBoxUi dialogUi, GameObject parentGO = null, GameObject goToAttachUiTo = null)
		{
			GameObject dialogGO;
			if (parentGO != null) { dialogGO = parentGO.aEx_GetOrAddChild("UiDialog"); }
			else { dialogGO = Singleton.aEx_GetOrAddGOSingleton("UiDialog"); }

			showDialogInWorldSpace(dialogUi, dialogGO, goToAttachUiTo);
		}
	
		private static void showDialogInWorldSpace(DialogBoxUi dialogUi, GameObject dialogGO, GameObject goToAttachUiTo)
		{
			// Removing both components first stops a dialog shown without goToAttachUiTo from
			// following the target of an earlier call on the same host.
			dialogGO.aEx_RemoveComponent<WorldSpaceUiPlacer>();
			dialogGO.aEx_RemoveComponent<SimpleUiScreen>();

			if (goToAttachUiTo != null)
			{
				// A dialog attached to a scene object gets a 3 px border and a WorldSpaceUiPlacer
				// that follows that object.
				dialogUi.borderSizeInPx = 3; 
				dialogGO.aEx_GetOrAddComponent<WorldSpaceUiPlacer>().targetToFollow = goToAttachUiTo;
			}
			SimpleUiScreen uiScreen = dialogGO.aEx_GetOrAddComponent<SimpleUiScreen>();
			uiScreen.show(dialogUi);
			uiScreen.getCurrentUi().aEx_GetOrAddComponent<FadeInViaAlpha>();
		}
	}
}
