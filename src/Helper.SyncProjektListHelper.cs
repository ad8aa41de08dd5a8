/*
 * UI and callback helpers for downloading a project from the project list. A dialog asks whether
 * to fetch the full project or only its layout and passes that choice on as a bool.
 * OnRemoteHoloDownloaded turns a remote project response into either a download-error status or a
 * call to SyncProjectListLogic.downloadSlideJsonAndAssets.
 */
using System;
using ZentaFen.Controller;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;

public static class SyncProjectHelper
{
	#region -------------------------- helper methods -------------------------------------

	/// <summary>
	/// A null response or a non-empty error sets a download-error status from the message extracted
	/// from the response, which may itself be null here, and stops. Otherwise the remote project
	/// goes, with both flags, the local tour and the two callbacks, to
	/// SyncProjectListLogic.downloadSlideJsonAndAssets.
	/// </summary>
	private static void OnRemoteHoloDownloaded(
		Project clickedTour, 
		bool forceDownloadAllAssets,
		Action OnAssetsDownloaded,
		bool downloadLayoutOnly, 
		HoloResponse response)
	{
		if (response == null || !response.error.isNullOrEmpty())
		{
			clickedTour.setStatusToDownloadError(clickedTour.getErrMessageFromResp(response));
			Log.e("err: downloadNeededSlideJson with resp=" + response?.error);
			return;
		}

		var offlineProj = response.data;
		Action OnDownloaded = () => { clickedTour.setStatusToDownloadError(string.Empty); };
		SyncProjectListLogic.downloadSlideJsonAndAssets(forceDownloadAllAssets, downloadLayoutOnly, clickedTour, offlineProj, OnDownloaded, OnAssetsDownloaded);
	}

	/// <summary>
	/// Shows the warning text, a full-download row and a layout-only row. Each choice closes the
	/// screen with saveAndCloseScreen and then calls onDownloadClicked with false for full and true
	/// for layout only. CANCEL closes with cancelAndCloseScreen and never calls it.
	/// </summary>
	public static void ShowDownloadWarningDialogBox(string warningText, Action<bool> onDownloadClicked)
	{
		var f = Singleton.instance<SimpleUiFactory>(true);
		DialogBoxOverlay.showOverlay((uiA, fA, verticalPanel) =>
		{
			var body = verticalPanel.aEx_addChild(fA.newVerticalPanel(16f, 8));

			body.aEx_addChild(
				fA.newTextCaption(
					warningText,
					alignment: TextAnchor.MiddleCenter, relativeWidth: 1f));

			//Full download button
			var downloadFullProj = fA.newHorizontalPanel(16, 16, TextAnchor.MiddleCenter);
			var choiceFull = fA.newButton("Download full project", btn =>
			{
				uiA.saveAndCloseScreen();
				onDownloadClicked.InvokeIfNotNull(false);
			});
			string moreInfoFull = "This includes all the content in your HoloBuilder Project";
			var moreInfoButtonFull = getMoreInfoGO(fA, moreInfoFull);
			downloadFullProj.aEx_addChild(choiceFull);
			downloadFullProj.aEx_addChild(moreInfoButtonFull);

			//Layout download button
			var downloadLayoutProj = fA.newHorizontalPanel(16, 16, TextAnchor.MiddleCenter);
			var choiceLayout = fA.newButton("Download project layout", btn =>
			{
				uiA.saveAndCloseScreen();
				onDownloadClicked.InvokeIfNotNull(true);
			});
			string moreInfoLayout = "This includes only the sheets and location marks on your HoloBuilder Project";
			var moreInfoButtonLayout = getMoreInfoGO(fA, moreInfoLayout);
			downloadLayoutProj.aEx_addChild(choiceLayout);
			downloadLayoutProj.aEx_addChild(moreInfoButtonLayout);

			body.aEx_addChild(downloadFullProj);
			body.aEx_addChild(downloadLayoutProj);

			var cancleButton = fA.newBorderlessButton("CANCEL", 0.3f, btn =>
			{
				uiA.cancelAndCloseScreen();
			});
			var btnTxt = cancleButton.GetComponentInChildren<Text>();
			btnTxt.alignment = TextAnchor.MiddleRight;

			// A 0.7-width placeholder beside the 0.3-width cancel button pushes it to the right
			// edge of the row.
			var hPadd = fA.newHorizontalPanel(TextAnchor.MiddleCenter);
			hPadd.aEx_addChild(fA.newPlaceholder(0.7f));
			hPadd.aEx_addChild(cancleButton);

			body.aEx_addChild(hPadd);
		});
	}

	/// <summary>
	/// Builds a help icon whose tap opens a non-fullscreen transparent overlay showing infoText in
	/// white; touching the overlay closes it. The caption is built with the captured factory f
	/// rather than the overlay's own.
	/// </summary>
	private static GameObject getMoreInfoGO(SimpleUiFactory f, string infoText)
	{
		var moreInfo = f.newImage("RenraVo/SimpleUi/Icons/white/ic_help_white", 0.12f, btn =>
		{
			TransparentOverlay.showOverlay((o_ui, o_f, o_target) =>
			{
				o_target.aEx_addChild(f.newTextCaption(
					infoText, Color.white,
					alignment: TextAnchor.MiddleCenter, relativeWidth: 1f, preferredHeight: -1f)
				);

			}, closeOnTouch: true, fullscreen: false);
		});
		return moreInfo;
	}
	#endregion
}
