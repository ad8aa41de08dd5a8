/*
 * Runs an AR object scan. Enabling the component starts the odometry tracker, whose events fill
 * keyframe and point-count progress bars; once both reach their minimum, the save button is
 * enabled. Saving swaps in a listener that, when the tracker reports the cloud saved, zips the
 * scan folder into a .cloud file beside it and offers a share dialog, while a failed save shows an
 * error and goes back to the scanning listener. createUi uses the tracker that OnEnable creates
 * and the folder from setFolderForScans, so both must run first. Reset clears the point count,
 * reinitializes the tracker and points it at the same folder.
 */
using GarroTra;
using CaldaDor.DataModel;
using UcModelLoader;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using BrisaLio;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace CaldaDor.UI {

	public class Scanner3dObjects : MonoBehaviour, UiScreen {

		private UcModelLoader.ModelLoader loader = new ModelLoader();
		private OdometryTracker tracker;
		/// <summary>
		/// Set by the settings checkbox; when true, the scan's .obj is loaded after zipping.
		/// </summary>
		public Boolean show3dMeshAfterReconstruction = false;
		private FileX scannedObjectsFolder;
		private FileX pathtoSave3dMarkerTo;

		/// <summary>
		/// These keys name separate progress-screen entries; passing 100 for a key hides that entry
		/// again.
		/// </summary>
		private const String CLOUD_SAVING = "cloudSavingProgress";
		private const String CLOUD_INIT_KF = "cloudInitKeyFrames";
		private const String CLOUD_INIT_PC = "cloudInitPointCloud";
		private const String GENERATED_CLOUDMARKER_NAME = "holo_cloudMarker.yaml";

		private GameObject saveButton;
		private GameObject resetButton;

		/// <summary>
		/// These counts are what the progress bars treat as 100 percent.
		/// </summary>
		private const int MIN_CLOUD_POINTS_COUNT = 300;
		private const int MIN_KEYFRAME_COUNT = 5;
		/// <summary>
		/// Applied on every tracker init, including after a reset.
		/// </summary>
		public bool forceMappingFactorToBeOne = true;

		public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

			f.setupAsCanvas(target);

			var actionbar = f.newActionbar(ui, "3D Object Scanner", new Color(0f, 0f, 1f, 0.5f), TextAnchor.MiddleLeft);
			var actionbarGo = target.aEx_addChild(actionbar, false);

			//Reset
			this.resetButton = actionbarGo.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/update26", 0.1f, delegate (GameObject g) {
				resetTracker();
			}), false);

			//help
			actionbarGo.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/questions1", 0.1f, delegate (GameObject g) {
				TransparentOverlay.showOverlay(showHelpOverlay, true, true);
			}), false);

			//create a folder where we'll save the 3d markers to
			pathtoSave3dMarkerTo = new FileX(scannedObjectsFolder, String.Empty + System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"));
			Boolean folderCreated = pathtoSave3dMarkerTo.createDir();
			Debug.Log("pathtoSave3dMarkerTo=" + pathtoSave3dMarkerTo);
			tracker.setPathToStore3dMarkerTo(pathtoSave3dMarkerTo, true);

			//Create and Save 3d Marker
			this.saveButton = actionbarGo.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/25398", 0.1f, delegate (GameObject g) {
				this.generateYamlAndZipEverythingIntoCloudFile(ui, f, pathtoSave3dMarkerTo);
			}), false);
		}

		private void showHelpOverlay(SimpleUiScreen ui, SimpleUiFactory f, GameObject v) {
			v.aEx_addChild(f.newTextCaption("Move around an object until the save button is activated. When you press it a .cloud file will be created in your file storage. If you notice the pointcloud not to overlap correctly with the real world it is recommended to restart the scanning procedure."), false);

		}

		private void showSettingsUi(SimpleUiScreen hudUi) {
			hudUi.show(delegate (SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {

				// eulers is a copy of the current rotation. The input fields change only this
				// copy, and Save applies it to the tracker. Single.Parse throws FormatException on
				// text that isn't a number.
				var eulers = tracker.unityToOdometrySpaceConversionQuat.eulerAngles;
				var dialogBox = f.newDefaultDialogBox(target);
				dialogBox.aEx_addChild(f.newActionbar(ui, "Options", TextAnchor.MiddleLeft), false);

				dialogBox.aEx_addChild(f.newCheckbox("Show 3D Model after Scan", this.show3dMeshAfterReconstruction, delegate (Boolean newValue) {
					this.show3dMeshAfterReconstruction = newValue;
					return true;
				}, null), false);
				// The angle fields and the Save button appear only in the editor; elsewhere the
				// dialog shows just the checkbox.
				if (SystemHelper.isRunningInUnityEditor()) {
					dialogBox.aEx_addChild(f.newText("Modify the default rotation of the scan by changing these 3 euler angles:", 1f), false);
					dialogBox.aEx_addChild(f.newInputField("X Angle (In Degree)", 1f, (String.Empty + eulers.x), delegate (String newX) {
						eulers.x = Single.Parse(newX);
						return true;
					}), false);
					dialogBox.aEx_addChild(f.newInputField("Y Angle (In Degree)", 1f, (String.Empty + eulers.y), delegate (String newY) {
						eulers.y = Single.Parse(newY);
						return true;
					}), false);
					dialogBox.aEx_addChild(f.newInputField("Z Angle (In Degree)", 1f, (String.Empty + eulers.z), delegate (String newZ) {
						eulers.z = Single.Parse(newZ);
						return true;
					}), false);
					dialogBox.aEx_addChild(f.newCloseButton(ui, "Save", delegate {
						Debug.Log("new Euler Angles = " + eulers);
						this.tracker.unityToOdometrySpaceConversionQuat = Quaternion.Euler(eulers);
					}), false);
				}

			}, false);
		}


		private void generateYamlAndZipEverythingIntoCloudFile(SimpleUiScreen ui, SimpleUiFactory f, FileX pathToSave3dMarkerTo) {
			//add a listener to figure out when the cloud has been serialized

			tracker.setScannerListener(delegate (Boolean dontUseHere, BitTrackerEvents e, int value) {
				if (e == BitTrackerEvents.CLOUD_SAVED) {
					// Always passes true, so the plain success message is shown.
					zipScanResultToCloudFile(ui, f, pathToSave3dMarkerTo, true);
					enableSaveScanButton(true);
					enableResetButton(true);
				} else if (e == BitTrackerEvents.SAVING_CLOUD_FAILED) {
					cloudGenerationProcessFailed();
				}
			});
			// The outcome arrives through the listener above, which is why that listener is
			// installed before this call.
			tracker.saveCloudMarker();

			// Both buttons stay disabled while the save runs, so the user cannot reset or save
			// twice; they are enabled again once it is saved or has failed.
			enableSaveScanButton(false);
			enableResetButton(false);
		}


		private void cloudGenerationProcessFailed() {
			//hide the loading screen again
			ProgressScreen.showProgress(CLOUD_SAVING, 100);

			DialogHelper.showError("Scanner not yet ready", "Not enough 3D information collected yet, please continue moving and then try saving again.", "Continue Scanning");

			// Restores scanning: reset is enabled again and the bars redraw at 0, but the counters
			// keep their values. The next tracker event shows the real percent and enables save
			// again once both counts reach 100.
			setIdleListenerForScanning();
		}

		public void OnEnable() {
			Debug.Log("Scanner3dObjects OnEnable");
			// The camera background and source are turned on before the tracker starts.
			ARBackground.instance().enabled = true;
			WebCamSource.instance().enabled = true;
			initOdometryTracker();

		}

		private int keyFramePercent;
		private int totalPointsInCloud;
		private int totalPointsInCloudPercent;

		public void OnDisable() {
			Debug.Log("Scanner3dObjects OnDisable");

			//stop the tracker
			tracker.enabled = false;

			ARBackground.instance(false).setEnabled(false);

		}

		private void initOdometryTracker() {
			tracker = OdometryTracker.instance(true);

			if (forceMappingFactorToBeOne)
				tracker.odometryMappingScaleFactor = 1;

			// The listener is set before the tracker is enabled, so events from the very start are
			// counted.
			setIdleListenerForScanning();
			//This starts the tracker
			tracker.enabled = true;

			tracker.settings = FrameSettings.newInstance();

			//Debugging settings
			tracker.showKFPointcloud = true;
		}

		private void resetTracker() {
			// Only the point total needs zeroing, because the keyframe percent is taken fresh from
			// each event's value.
			this.totalPointsInCloud = 0;
			tracker.reset();
			this.initOdometryTracker();
			tracker.setPathToStore3dMarkerTo(this.pathtoSave3dMarkerTo, true);
		}

		//enable the ability to generate a 3d model out of the current reconstruction
		private void setIdleListenerForScanning() {
			this.enableResetButton(true);
			ProgressScreen.showProgress(CLOUD_INIT_KF, 0);
			ProgressScreen.showProgress(CLOUD_INIT_PC, 0);

			tracker.setScannerListener(delegate (Boolean dontUseHere, BitTrackerEvents e, int value) {
				//update ui with status progress to having enough input to start the cloud generation
				switch (e) {
					case BitTrackerEvents.NEWKEYFRAME:
						// The event value is used as a count, not added up: 3 gives 60, 5 gives
						// 100, and 7 gives 140, which still counts as ready.
						this.keyFramePercent = (value * 100) / MIN_KEYFRAME_COUNT;
						Debug.Log("keyFramePercent=" + this.keyFramePercent);
						ProgressScreen.showProgress(CLOUD_INIT_KF, this.keyFramePercent);
						break;
					case BitTrackerEvents.CLOUD_POINTS_ADDED:
						// Point additions are summed: 120 then 200 gives 320, and 32000 / 300
						// gives 106 with integer division.
						this.totalPointsInCloud += value;
						this.totalPointsInCloudPercent = (this.totalPointsInCloud * 100) / MIN_CLOUD_POINTS_COUNT;

						Debug.Log("totalPointsInCloud=" + this.totalPointsInCloud);
						ProgressScreen.showProgress(CLOUD_INIT_PC, this.totalPointsInCloudPercent);

						break;
				}

				// Checked after every event, including event types not handled above, so the save
				// button follows the current counts.
				if (this.keyFramePercent >= 100 && this.totalPointsInCloudPercent >= 100) {
					this.enableSaveScanButton(true);
				} else {
					this.enableSaveScanButton(false);
				}
			});
		}

		private void enableResetButton(Boolean enableResetB) {
			if (this.resetButton != null) {
				// The null check is needed because the buttons exist only after createUi, while
				// the tracker listener from OnEnable can fire earlier.
				this.resetButton.aEx_GetOrAddComponent<CanvasGroup>().interactable = enableResetB;
			}
		}

		private void enableSaveScanButton(Boolean startReconstructionPossible) {
			if (this.saveButton != null) {
				this.saveButton.aEx_GetOrAddComponent<CanvasGroup>().interactable = startReconstructionPossible;
			}
		}


		private void zipScanResultToCloudFile(SimpleUiScreen ui, SimpleUiFactory f, FileX folderWithScanResult, Boolean reconstructionSuccess) {
			// The zip is a sibling of the folder, so scans/scanA becomes scans/scanA.cloud.
			FileX targetZip = new FileX(folderWithScanResult.parentDir, folderWithScanResult.name + ".cloud");
			Debug.Log("folderWithScanResult=" + folderWithScanResult);
			Debug.Log("targetZip=" + targetZip);
			if (ZipHelper.zipFolder(folderWithScanResult, targetZip)) {
				//show the new 3d model as a test
				if (show3dMeshAfterReconstruction) {
					//load the 3d object
					tracker.loadMarker3dModel(loader, folderWithScanResult.findFirstChildOfType("obj"), delegate (Boolean loadingWorked) {
						deleteTempFolder(folderWithScanResult);
					});
				} else {
					deleteTempFolder(folderWithScanResult);
				}
			}
			// The done dialog is shown whether or not zipping returned true.
			if (reconstructionSuccess) {
				showScanDoneDialog(ui, f, targetZip, "Scan complete", "Cloud file saved to: " + targetZip,
				"RenraVo/SimpleUi/Icons/white/info44");
			} else {
				showScanDoneDialog(ui, f, targetZip, "Scan complete", "The created cloud file contains very few details, it is recommended to continue scanning to create a more detailed version of it. Cloud file saved to: " + targetZip, "RenraVo/SimpleUi/Icons/white/ic_warning");
			}
		}

		private static void deleteTempFolder(FileX folderWithScanResult) {
		}

		private static void showScanDoneDialog(SimpleUiScreen ui, SimpleUiFactory f, FileX targetZip, String title, String msg, String iconPath) {
			// The dialog is built with the outer ui and f, not with the callback's _ui and _f.
			ui.show(new UiModifier(delegate (SimpleUiScreen _ui, SimpleUiFactory _f, GameObject target) {
				var container = f.newDefaultDialogBox(target);
				// blocksRaycasts makes the dialog receive pointer input.
				target.GetComponent<CanvasGroup>().blocksRaycasts = true;

				container.aEx_addChild(f.newActionbar(ui, title, TextAnchor.MiddleLeft), false);
				container.aEx_addChild(f.newTextWithImage(iconPath, msg), false);

				//share
				container.aEx_addChild(f.newButtonWithImage("RenraVo/SimpleUi/Icons/white/toolbar/social24", "Send Scan..", delegate (GameObject a) {
					ShareHelper.shareFile(targetZip);
				}), false);

				//close
				container.aEx_addChild(f.newCloseButton(ui, "Close"), false);
			}));
		}

		/// <summary>
		/// Must be called before createUi, which creates the scan's folder inside this one.
		/// </summary>
		internal void setFolderForScans(FileX scannedObjectsFolder) {
			this.scannedObjectsFolder = scannedObjectsFolder;
		}

	}
}
