/*
 * Previews a picked floorplan image and lets the user rename it, rotate it, and then add it as a
 * new project or as an extra sheet of an existing one. The constructor copies the picked file to a
 * temp "_preview" file, and every later step (display, rotation, saving) works on that copy.
 * createUi builds the header and waiting text, then on the next update adds the name editor and
 * hidden rotate icon and calls loadFloorplanPreviewV2. That method shows the image as a sprite
 * under a shared singleton object, fits the camera, and wires rotation, which rewrites the copy
 * and reloads the sprite. The confirm button passes the copy and the possibly edited name to
 * TourManager and then moves on to the camera connection screen.
 */
using System;
using Ionic.Zip;
using System.IO;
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
using ObteTia;

namespace GalroLia {
	public class SheetPreviewUI : UiScreen {
		string pickedFloorplanName;
		GameObject pleaseWaitTextGO;
		GameObject onRotateIcon;

		SlideContainer slideContainer;
		Project project;

		UnityEngine.Events.UnityAction<GameObject> onRotateImgPreview;
		Texture2D floorplanToShowTexture;

		FileX fileToShow;

		public SheetPreviewUI(Project project, SlideContainer slideContainer, FileX pickedFile) {
			//create copy of the picked file
			fileToShow = new FileX(LoadProjectExtension.getTempFileCacheFolder(), pickedFile.GetFileNameWithoutExtension() + "_preview");
			// Copies the file so that rotating, which overwrites the preview file, leaves the
			// picked original untouched.
			pickedFile.copyTo(fileToShow);

			pickedFloorplanName = pickedFile.getFileName();
			this.project = project;
			this.slideContainer = slideContainer;

		}

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
			GameObject main = target.aEx_addChild(f.newVerticalPanel());

			GameObject header = f.newActionbar(ui, string.Empty, TextAnchor.MiddleLeft);
			Text t = header.GetComponentInChildren<Text>();

			t.resizeTextForBestFit = true;
			// Best fit may only shrink the title, from its current font size down to 8, so long
			// file names still fit.
			t.resizeTextMaxSize = t.fontSize;
			t.resizeTextMinSize = 8;
			t.text = pickedFloorplanName;

			// The preview is parented to a shared singleton object so the cleanup at the end of
			// createUi can destroy it by fetching the same object again.
			GameObject floorplanImgPreview = getFloorPlanPreviewSingleton().aEx_addChild(new GameObject(
				"FloorplanImagePreview"));



			pleaseWaitTextGO = target.aEx_addChild(f.newTextCaption("Loading Sheet. Please wait..", JWConstants.white, -1, TextAnchor.MiddleCenter));
			f.initTransformStretchMiddle(pleaseWaitTextGO);


			target.execOnNextUpdate(() => {
				// The InputField is added to the target and uses the header's Text as its text
				// component, so typing edits the title in place; onEndEdit stores the final text
				// as the sheet name.
				InputField inputField = target.gameObject.aEx_GetOrAddComponent<InputField>();
				inputField.textComponent = t;

				inputField.onEndEdit.AddListener((string text) => {
					pickedFloorplanName = text;

				});
				inputField.text = pickedFloorplanName;
				header.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/25359", (a) => {
					inputField.Select();
					inputField.ActivateInputField();

				}));

				// onRotateImgPreview is still unassigned at this point; the icon stays hidden
				// until loadFloorplanPreviewV2 assigns the handler, attaches it and shows the
				// icon.
				onRotateIcon = header.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/rotate90degree", onRotateImgPreview));
				onRotateIcon.SetActive(false);


				ProgressScreen.showProgress("previewFloorplan", 0);
				loadFloorplanPreviewV2(ui, fileToShow, f, target, floorplanImgPreview, project, slideContainer);


			});

			main.aEx_addChild(header);

			// The second LifecycleListener callback destroys the shared preview object and the
			// loaded Texture2D, so neither is left behind after this screen.
			target.aEx_GetOrAddComponent<LifecycleListener>().setup(null, () => {
				getFloorPlanPreviewSingleton().aEx_destroy(false);

				if (floorplanToShowTexture != null) {
					floorplanToShowTexture.destroy();
				}

			});

		}


		void loadFloorplanPreviewV2(SimpleUiScreen uiP, FileX pickedFile, SimpleUiFactory f, GameObject target, GameObject floorplanImgPreview, Project project, SlideContainer slideContainer) {

			RenraVo.SimpleUi.Util.ProgressScreen.showProgress("previewFloorplan", 50);

			addCancelConfirmButtons(uiP, f, target, project, slideContainer);

			// The file is loaded twice: as a Sprite for display and, below, as a Texture2D that
			// rotation works on and writes back.
			Sprite loadedFile = IO.loadAsset<Sprite>(pickedFile);
			SpriteRenderer spriteRendt = floorplanImgPreview.AddComponent<SpriteRenderer>();
			spriteRendt.sprite = loadedFile;
			floorplanImgPreview.AddComponent<OnDestroyListener>().onDestroy = () => {
				floorplanImgPreview.aEx_DestroySpriteTexture();
			};

			// The bounds size is read after the sprite is assigned and before any scaling, so it
			// is the sprite's unscaled size that prepareCamPosition normalizes.
			Vector3 previewSize = spriteRendt.bounds.size;
			floorplanToShowTexture = IO.loadAsset<Texture2D>(pickedFile);

			prepareCamPosition(floorplanImgPreview, previewSize);

			RenraVo.SimpleUi.Util.ProgressScreen.showProgress("previewFloorplan", 100);

			showPleaseWaitText(false);


			target.execOnNextUpdate(() => {
				// Rotation must finish writing the file before changeSpriteImageOf reloads the
				// sprite from it, or the old image would be shown again.
				onRotateImgPreview = (a) => {
					RenraVo.SimpleUi.Util.ProgressScreen.showProgress("rotateFloorplanPreview", 20);
					RotateAndSaveTextureToImg();

					RenraVo.SimpleUi.Util.ProgressScreen.showProgress("rotateFloorplanPreview", 100);
					changeSpriteImageOf(floorplanImgPreview, pickedFile);

				};
				onRotateIcon.SetActive(true);
				f.setOnClick(onRotateIcon, onRotateImgPreview);

			});

		}

		void RotateAndSaveTextureToImg() {
			// Each call turns the texture kept from the previous call, so repeated clicks keep
			// rotating further.
			floorplanToShowTexture = JpgHelper.RotateTexture(floorplanToShowTexture);
			RenraVo.SimpleUi.Util.ProgressScreen.showProgress("rotateFloorplanPreview", 40);

			var bytes = floorplanToShowTexture.EncodeToJPG();
			RenraVo.SimpleUi.Util.ProgressScreen.showProgress("rotateFloorplanPreview", 60);
			// Overwrites the preview copy, which the confirm button later passes to TourManager,
			// so the saved sheet keeps the rotation.
			File.WriteAllBytes(fileToShow.path, bytes);
			RenraVo.SimpleUi.Util.ProgressScreen.showProgress("rotateFloorplanPreview", 80);
		}


		/// <summary>
		/// Returns false and does nothing if the waiting text was never created; otherwise only the
		/// "Caption" Text is toggled while its object stays active.
		/// </summary>
		bool showPleaseWaitText(bool enable) {
			if (pleaseWaitTextGO != null) {
				Text waitText = pleaseWaitTextGO.aEx_getComponentInChildX<Text>("Caption");
				waitText.enabled = enable;
				return true;
			}
			return false;
		}

		static void prepareCamPosition(GameObject floorplanImgPreview, Vector3 previewSize) {
			// Scales the sprite so its longer side becomes one unit; for bounds of 4 by 2 the
			// factor is 1/4 = 0.25, giving 1 by 0.5.
			float scaleFactor = 1f / Math.Max(previewSize.x, previewSize.y);
			floorplanImgPreview.transform.localScale = new Vector3(scaleFactor,
				scaleFactor, scaleFactor);
			// The camera is set up first so that the sprite's rotation is copied from the camera's
			// new downward rotation and faces it.
			setupCamera();

			floorplanImgPreview.transform.rotation = GarroTra.UserHead.mainCamera.transform.rotation;
		}

		static void setupCamera() {
			ZoomableV2.instance().setEnabled(true);

			ZoomableV2.instance().resetZoom();

			// Places the camera one unit above the origin looking straight down, the position and
			// rotation MoveCamByDrag expects.
			GarroTra.UserHead.mainCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
			GarroTra.UserHead.mainCamera.transform.position = new Vector3(0, 1f, 0);
		}

		static SpriteRenderer addSpriteImageTo(GameObject targetGo, FileX imageFile) {
			Sprite mySprite = IO.loadAsset<Sprite>(imageFile);
			SpriteRenderer spriteRendt = targetGo.AddComponent<SpriteRenderer>();
			spriteRendt.sprite = mySprite;

			targetGo.AddComponent<OnDestroyListener>().onDestroy = () => {
				targetGo.aEx_DestroySpriteTexture();
			};
			return spriteRendt;
		}

		static void changeSpriteImageOf(GameObject targetGo, FileX file) {
			// Destroys the current sprite's texture before loading the new one; the object must
			// already have a SpriteRenderer.
			targetGo.aEx_DestroySpriteTexture();
			Sprite mySprite = IO.loadAsset<Sprite>(file);
			SpriteRenderer spriteRendt = targetGo.GetComponent<SpriteRenderer>();

			spriteRendt.sprite = mySprite;
		}

		private void addCancelConfirmButtons(SimpleUiScreen uiP, SimpleUiFactory f, GameObject target, Project project, SlideContainer slideContainer) {

			GameObject cancelConfirmButtons = target.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
			f.initTransformStretchBottom(cancelConfirmButtons);

			// Placeholders on both sides keep the two icons centered in the bottom bar.
			cancelConfirmButtons.aEx_addChild(f.newPlaceholder(alpha: 0.3f));

			cancelConfirmButtons.aEx_addChild(
				f.newIcon("RenraVo/SimpleUi/Icons/white/25364",
					(a) => {
						uiP.cancelAndCloseScreen();
					}));
			cancelConfirmButtons.aEx_addChild(
				f.newIcon("RenraVo/SimpleUi/Icons/white/25179",
					(a) => {
						// When no project is given, newProject creates one and writes it and its
						// container into these captured parameters, so the next screen receives
						// the new objects.
						if (project == null || slideContainer == null) {
							TourManager.newProject(fileToShow, out project, out slideContainer, pickedFloorplanName);
						}
						else {
							TourManager.addAdditionalSheet(fileToShow, project, slideContainer, pickedFloorplanName);
						}

						uiP.saveAndCloseScreen();
						uiP.show(new ConnectCamInfoUIV2((connectCamInfoUi) => {
							showNextScreenAction(connectCamInfoUi, project, slideContainer);
						}));
					}));

			cancelConfirmButtons.aEx_addChild(f.newPlaceholder(alpha: 0.3f));

			cancelConfirmButtons.SetActive(true);

		}

		public static void showNextScreenAction(SimpleUiScreen ui, Project proj, SlideContainer t) {
			// The info screens setting decides whether the step info screen or the floorplan
			// manager comes next.
			if (JobWalkSettings.getInfoscreensEnabled()) {
				ui.show(new StepInfoProcedureViaWiFi(proj, t));
			}
			else {
				ui.show(new FloorplanManagerHud(proj, t));
			}
		}

		static GameObject getFloorPlanPreviewSingleton() {
			return Singleton.aEx_GetOrAddGOSingleton("FloorplanImgPreview");
		}

	}
}
