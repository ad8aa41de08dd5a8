/*
 * Shows a list of rooms that can be linked from the current slide and hands the chosen one back to
 * the caller. createUi builds the list from the current slide's linkable slides, newest last
 * reversed to first, and one RoomListItemUi row per slide. Each row looks up the open screen
 * through getCurrentUiModifier and, on click, calls its onWaypointSelected, which saves and closes
 * the screen before calling the constructor's onSelected callback.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using SimpleUi.UI;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using CyneZo;
using RenraVo.SimpleUi.UI.ListUi;
using static RenraVo.SimpleUi.UI.DropdownExt;
using CaldaDor.DataModel;
using ZentaFen;
using RenraVo.SimpleUi;
using RenraVo;
using CaldaDor;

namespace GalroLia {
	public class SelectRoomForLinkUi : UiScreen {

		internal Action<Slide> onWaypointSelected;
		Slide activeSlide;
		Slide currentFloorplanSlide;
		private Action<Slide> onSelected;

		public SelectRoomForLinkUi(Slide currentWP, Slide activeSlide , Action<Slide> onSelected) {
			currentFloorplanSlide = currentWP;
			this.onSelected = onSelected;
			this.activeSlide = activeSlide;
		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			CyneZo.AnalyticsHelper.TrackScreenEvent("SelectRoomForLinkUi", "Select room for link");

			List<Slide> linkableSlides = currentFloorplanSlide.listOfLinkableSlidesV3(activeSlide);
			// Reverses the list in place so the rows appear in the opposite order from what
			// listOfLinkableSlidesV3 returns.
			linkableSlides.Reverse();

			GameObject actionbar = f.newActionbar(ui, "Select room for link", TextAnchor.MiddleLeft);

			target.aEx_addChild(f.createListUi<Slide, RoomListItemUi>(ui, linkableSlides, actionbar));

			// Assigned after the list is built; rows read this field only when clicked, so it is
			// set by the time a row uses it.
			onWaypointSelected = (selectedTargetSlide) => {
				ui.saveAndCloseScreen();
				onSelected(selectedTargetSlide);

			};
		}


		internal class RoomListItemUi : ListUiItem<Slide> {

			const int textCaptionSize = 20;
			GameObject imageGo;
			Image image;
			GameObject mainTextGo;
			Text mainText;
			Button button;
			SimpleUiScreen ui;
			Slide slideListItem;
			SelectRoomForLinkUi listUi;

			public GameObject setupUi(GameObject obj, SimpleUiScreen ui, SimpleUiFactory f, Slide item) {
				this.ui = ui;
				slideListItem = item;

				// Cached on the first setup, so a recycled row keeps pointing at the same screen.
				if (listUi == null) {
					listUi = ui.getCurrentUiModifier<SelectRoomForLinkUi>();
				}
				string imageToShow;
				imageToShow = "CaldaDor/Icons/hotspot_empty";

				// A null obj means a new row is built; otherwise the row's existing objects are
				// reused and only its caption and click handler are rebound.
				if (obj == null) {
					obj = f.newHorizontalPanel(TextAnchor.MiddleCenter);
					imageGo = obj.aEx_addChild(f.newImage(imageToShow));
					mainTextGo = obj.aEx_addChild(f.newTextCaption(item.slideName, textCaptionSize, TextAnchor.MiddleLeft, 1f));
					mainText = mainTextGo.GetComponentInChildren<Text>();

					obj.aEx_GetOrAddComponent<RectMask2D>();
					button = f.setOnClick(obj, (a) => {
						listUi.onWaypointSelected(item);
						Toast.show("Linked to room '" + item.slideName + "'", 16, 1.5f);

					});
				}
				else {
					mainText.text = item.slideName;
					// Clears the old listener so a recycled row does not also fire for the slide
					// it showed before.
					button.onClick.RemoveAllListeners();
					button.onClick.AddListener(() => {
						listUi.onWaypointSelected(item);
						Toast.show("Linked to room '" + item.slideName + "'", 16, 1.5f);

					});
				}

				return obj;
			}
		}
	}
}
