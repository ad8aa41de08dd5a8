/*
 * Sets up a test scene and a form that collects a project's name, area and address before upload.
 * UiTestHelper, when enabled, starts MainThread, sets the shared factory's colors, and shows a
 * screen with one button that opens UploadProjectUI for a new dummy project on the main screen
 * singleton. UploadProjectUI edits the passed project directly as each field validates, converting
 * square meters to square feet when that unit is selected. Uploading refreshes the project's JSON
 * and calls the optional callback, while cancelling or leaving by the cancel listener marks the
 * project with an upload error.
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
	public class UiTestHelper : MonoBehaviour {

		public UiTestHelper() {

		}
		void OnEnable() {
			MainThread.getInstance();
			var f = Singleton.instance<SimpleUiFactory>();
			// Colors are set on the shared factory before any screen is built, so every element
			// created afterwards uses them.
			f.colorPrimary = JWConstants.toolbar;
			f.colorAccent = JWConstants.yellow;
			f.colorButtonBg = JWConstants.yellow;
			f.colorButtonText = JWConstants.bgColor;
			f.colorBg = JWConstants.bgColor;

			f.colorTextPrimary = JWConstants.white;


			f.elemShadowCount = 0;

			getMainScreen().show(showDummyScreen);
		}

		void showDummyScreen(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			Project proj = new Project();
			proj.name = "bluuuub";
			GameObject main = f.newDefaultVerticalContainer(target);

			main.aEx_addChild(f.newButton("show UploadProjectUI", (a) => {
				// Passes no update callback, so uploading from this test screen only updates the
				// project.
				ui.show(new UploadProjectUI(proj, null));
			}));
		}

		public static SimpleUiScreen getMainScreen() {
			var screen = Singleton.aEx_GetOrAddGOSingleton("MainScreen");

			return screen.aEx_GetOrAddComponent<SimpleUiScreen>();
		}

	}

	public class UploadProjectUI : UiScreen {
		Project holo;
		Action OnProjectUpdated;

		const float SQ_METER_TO_SQ_FOOT_FACTOR = 10.76391f;

		public UploadProjectUI(Project p, Action OnProjectUpdated) {
			this.holo = p;
			this.OnProjectUpdated = OnProjectUpdated;
		}
		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			var main = f.newDefaultVerticalContainer(target);

			main.aEx_addChild(f.newActionbar(ui, "Upload Project"));

			var warningText = main.aEx_addChild(
				f.newWarningText("A project area must be larger than 0 and the address can't be empty. \nPlease provide a valid area size and a valid address")
				,false);

			// The warning starts hidden and is shown or hidden by the area and address validators.
			warningText.aEx_SetActive(false);

			var content = main.aEx_addChild(f.newVerticalPanel(24, 48));




			var projNameInput = f.newInputFieldV2(
				"Project Name*",
				1f,
			holo.name,
			(projName) => {
				// An empty name is ignored, leaving the old name, but the field still reports
				// valid.
				if (!projName.isNullOrEmpty()) {
					holo.name = projName;
				}
				return true;
			});
			content.aEx_addChild(projNameInput);

			var dropdownContr = new RemoteContr();

			var areaRow = content.aEx_addChild(f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter));
			areaRow.GetComponent<HorizontalLayoutGroup>().childAlignment = TextAnchor.LowerCenter;

			// An area of zero is shown as an empty field rather than "0".
			string areaInText = holo.sqrftUse == 0 ? null : holo.sqrftUse.ToString();

			var sqrftUse = f.newInputFieldV2(
				"Project Area*",
				1f,
				areaInText,
				(newValueFromUi) => {
					if (newValueFromUi.isNullOrEmpty()) {
						warningText.aEx_SetActive(true);
						return false;
					}
					try {
						int newValueInSqft = int.Parse(newValueFromUi);
						// Entry 0 of the dropdown is "sq ft"; the unit is read when the field
						// validates, and the dropdown actions only log, so changing the unit
						// converts nothing until the field validates again.
						bool unitIsSqft = dropdownContr.getSelectedEntry() == 0;
						if (!unitIsSqft) {
							// The product is truncated toward zero; for example 100 sq m gives
							// 1076.391, stored as 1076 sq ft.
							newValueInSqft = (int)(newValueInSqft * SQ_METER_TO_SQ_FOOT_FACTOR);
							Debug.Log("Calculated sqft value is:" + newValueInSqft);
						}

						if (newValueFromUi.Equals("0") || newValueFromUi.isNullOrEmpty() || newValueInSqft < 0) {
							warningText.aEx_SetActive(true);
							return false;
						}
						else {
							warningText.aEx_SetActive(false);
						}
						holo.sqrftUse = newValueInSqft;
						return true;
					}
					catch {
						Debug.LogError("failed parsing sqft to int: " + newValueFromUi);
						return false;
					}

				}
			,contentType : InputField.ContentType.IntegerNumber);
			areaRow.aEx_addChild(sqrftUse);
			SimpleUiFactory.applyLayoutElem(sqrftUse, 3f, 0f);

			Action changeToSqft = () => {
				Debug.Log("sqft");
			};


			Action changeToM = () => {
				Debug.Log("m");
			};

			List<Pair<Dropdown.OptionData, Action>> test = new List<Pair<Dropdown.OptionData, Action>>();

			test.Add(new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("sq ft"), changeToSqft));
			test.Add(new Pair<Dropdown.OptionData, Action>(new Dropdown.OptionData("sq m"), changeToM));

			var dropdownCont = areaRow.aEx_addChild(f.newVerticalPanel(-1, 4));
			SimpleUiFactory.applyLayoutElem(dropdownCont, 1, 0f);
			f.setBackgroundToNonFilledDefaultButtonBg(dropdownCont, f.colorTextPrimary);
			dropdownCont.aEx_addChild(f.newDropdown(test, 0, dropdownContr, 1f));

			string addressInText = holo.address.isNullOrEmpty() ? null : holo.address;
			var addrInput = f.newInputFieldV2(
				"Project Address*",
				1f,
				addressInText,
				(addr) => {
					if (!addr.isNullOrEmpty()) {
						holo.address = addr;
						// The warning is left as the area check (run before) set it.
						return true;
					}

					warningText.aEx_SetActive(true);
					return false;

				}
			);
			content.aEx_addChild(addrInput);
			var okCancelButtonsContainer = f.newHorizontalPanel(24, 16);

			okCancelButtonsContainer.aEx_addChild(f.newPlaceholder());

			okCancelButtonsContainer.aEx_addChild(
				f.newCancelOkButtonsV2(
					ui,
					"UPLOAD",
					() => {
						CyneZo.AnalyticsHelper.TrackScreenEvent("UploadProjectUI", "setting up sq ft");
						holo.updateJson();
						// The project still uploads with a non-positive area; the case is only
						// logged.
						if (holo.sqrftUse <= 0) {
							Debug.LogError("sqft use is still " + holo.sqrftUse + ", will upload it anyway");
						}
						OnProjectUpdated.InvokeIfNotNull();
					},
					onCancelCallback: () => {
						holo.setStatusToUploadError("Please fill out project area and address before uploading the project!");
					}
				)
			);

			content.aEx_addChild(okCancelButtonsContainer);

			target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () => {
				// Leaving by cancel marks the project with the same upload error as the cancel
				// button.
				holo.setStatusToUploadError("Please fill out project area and address before uploading the project!");
				return true;
			};
		}
	}
}
