/*
 * Plays back a project of slides in a Unity scene. It reads the slide data from an extracted
 * project folder and picks a starting slide, then switches between slides while keeping a history
 * stack and broadcasting leave and enter events. It also configures the camera, sensor and
 * tracking components for each slide type. Every switch ends in showSlide, which loads the slide
 * object, sets the player state and camera, and then schedules background loads of neighbouring
 * slides on a shared queue. Node commands become click delegates through createCommandDelegate and
 * are dispatched by executeCommand. A floorplan overlay shows the plan as a sprite with clickable
 * hotspots and freezes camera rotation until closeFloorplan restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CaldaDor.UI;
using GarroTra;
using ObteTia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using DialogHelper = RenraVo.SimpleUi.UI.DialogHelper;
using ShareHelper = RenraVo.SimpleUi.Util.ShareHelper;
using CyneZo;
using BrisaLio;
using Application = UnityEngine.Application;
using Camera = UnityEngine.Camera;


namespace CaldaDor
{
	/// <summary>
	/// Holds the state of one loaded project: its folder, slide container, active slide and
	/// history. Several members read the static instance rather than this, so they act on whichever
	/// component ran Awake last.
	/// </summary>
	public class Holobuilder : MonoBehaviour, HoloRemoteControl
	{
		/// <summary>
		/// Event names broadcast on EventBus. floorplanChanged carries the new slide and is sent
		/// only when its parent floorplan differs from the active one.
		/// </summary>
		public const string EVENT_FLOORPLAN_CHANGED = "floorplanChanged";
		public const string EVENT_SHOW_LAYER = "showLayer";
		/// <summary>
		/// Broadcast with the Project after a web download has been processed, whether or not
		/// showing it succeeded.
		/// </summary>
		public const string EVENT_OPENHOLO = "openHolo";
		/// <summary>
		/// Carries the slide being left, which is null when the first slide is shown.
		/// </summary>
		public const string EVENT_LEFT_OLD_SLIDE = "leftOldSlide";
		public const string EVENT_ENTERED_NEW_SLIDE = "enteredNewSlide";
		/// <summary>
		/// Hotspots use order 2 so they draw above the floorplan sprite, which uses order 1.
		/// </summary>
		private const int WAYPOINT_SORTING_ORDER = 2;

		/// <summary>
		/// Root of the extracted project. Slides, thumbnails, logos, attached files and floorplans
		/// are all resolved relative to it, so it must be set before any slide loads.
		/// </summary>
		private FileX currentHoloFolder;
		public Project project;

		/// <summary>
		/// showSlide pushes the slide being left before every switch, and jumpBackInSlideHistory
		/// pops it again.
		/// </summary>
		private Stack<Slide> slideHistory = new Stack<Slide>();
		public SlideContainer slideContainer;
		public Slide activeSlide { get; private set; }

		private UcModelLoader.ModelLoader modelLoader = new UcModelLoader.ModelLoader();
		public SimpleUiScreen ui;
		/// <summary>
		/// Holds the background neighbour-slide loads; clearExistingDownloadCacheTasks aborts them
		/// before each new batch is queued.
		/// </summary>
		private FutureQueue<bool> downloadSlidesTasks = new FutureQueue<bool>(2, true, -1, true, true);
		/// <summary>
		/// Created in showFirstSlide. showSlide writes to it and the neighbour preload reuses its
		/// model loader, so neither works before showFirstSlide has run.
		/// </summary>
		private HoloConfig config;
		/// <summary>
		/// The two hotspot icons are loaded in OnEnable; the full icon marks the hotspot whose
		/// slide is the active slide.
		/// </summary>
		private Sprite hotspotSprite;
		private Sprite hotspotSpriteActive;

		/// <summary>
		/// File types for which an attachFile command stays clickable in stereo mode. Contains
		/// compares exactly, so "png" matches but "PNG" does not.
		/// </summary>
		private static readonly string[] validImageExtensions =
		{
			"jpg", "jpeg", "jif", "jfif", "jp2", "jpx", "j2k", "j2c", "bmp", "gif", "png", "tif", "tiff"
		};

		/// <summary>
		/// Looks up or creates a singleton GameObject named holoName and gets or adds the component
		/// on it, so the same name yields the same Holobuilder.
		/// </summary>
		public static Holobuilder getOrAddInstance(string holoName)
		{
			return Singleton.aEx_GetOrAddGOSingleton(holoName).aEx_GetOrAddComponent<Holobuilder>();
		}

		/// <summary>
		/// Needs a non-null activeSlide. The navigation helpers treat a null floorplan as meaning
		/// there is nowhere to go.
		/// </summary>
		internal Slide getActiveFloorplanSlide()
		{
			return activeSlide.getParentFloorplan();
		}

		/// <summary>
		/// Assigned in Awake and cleared in closeHolo; stereoMode and floorplan code reach it even
		/// from instance methods.
		/// </summary>
		[Obsolete("use getComponent instead, might be possible to have multiple holos shown at once in the future!")]
		public static Holobuilder instance { get; private set; }


		public void Awake()
		{
			instance = this;
		}

		public void OnEnable()
		{
			// Disables the QR scanner while a holo is shown, loads the hotspot icons and caps
			// rendering at 24 frames per second.
			QrCodeScanner.instance(false).setEnabled(false);
			hotspotSprite = IO.loadAsset<Sprite>("CaldaDor/Icons/hotspot_empty");
			hotspotSpriteActive = IO.loadAsset<Sprite>("CaldaDor/Icons/hotspot_full");

			Application.targetFrameRate = 24;
		}


		/// <summary>
		/// Downloads the zipped slide container and, in the callback, processes it with
		/// showHoloProject. The bool returned is the download call's own result; whether the
		/// project actually showed is only passed to onProjectLoaded.
		/// </summary>
		[Obsolete]
		public bool showHoloFromWeb(Project p, FileX folderToExtractTo, Action<bool> onProjectLoaded = null)
		{
			// The same task key is used for the 0 and 100 progress updates so that they refer to
			// one progress entry.
			var taskName = "downloadHoloFile";
			ProgressScreen.showProgress(taskName, 0);
			return p.downloadZippedSlideContainerFile(folderToExtractTo,
				projectPath =>
				{
					AnalyticsHelper.TrackEvent("LoadHolo", "from web");
					ProgressScreen.showProgress(taskName, 100);
					var success = showHoloProject(projectPath, folderToExtractTo, p);
					EventBus.Broadcast(EVENT_OPENHOLO, p);
					if (onProjectLoaded != null) onProjectLoaded.Invoke(success);
				});
		}

		internal SlideContainer getHoloProject()
		{
			return slideContainer;
		}

		/// <summary>
		/// Unzips the project into a subfolder named by the project id and stores the project JSON
		/// beside it. It then loads slides.json and shows the first slide. It returns false if the
		/// zip is missing, the JSON fails to load or no start slide is found.
		/// </summary>
		[Obsolete]
		public bool showHoloProject(FileX zippedHoloFilePath, FileX folderForAllCachedHolos, Project p)
		{
			project = p;
			var progressTask = "processHoloFile";
			ProgressScreen.showProgress(progressTask, 0);
			AnalyticsHelper.TrackScreen("Show Holo");

			if (!zippedHoloFilePath.exists)
			{
				Log.e("The file " + zippedHoloFilePath + " does not exist!");
				return false;
			}

			// Builds the folder name from the numeric id, for example id 42 gives the child folder
			// "42".
			var targetProjectFolder = folderForAllCachedHolos.getChild("" + p.id, false);

		    ZipHelper.unzip(zippedHoloFilePath, targetProjectFolder);
			p.saveProjectToJson(targetProjectFolder);

			// Must be assigned before loadSlideJson and showFirstSlide, because slide loading
			// resolves its files against this folder.
			currentHoloFolder = targetProjectFolder;


			ProgressScreen.showProgress(progressTask, 80);
			var loaded = false;
			if (loadSlideJson(p, targetProjectFolder))
			{
				loaded = showFirstSlide(slideContainer);
			}

			ProgressScreen.showProgress(progressTask, 100);
			return loaded;
		}

		/// <summary>
		/// Builds a fresh HoloConfig with its own download queue and hooks node commands to
		/// createCommandDelegate before showing the slide. The radial menu, network factory or 2D
		/// HUD and keyboard control are set up even when showSlide fails; only the window title
		/// waits for success.
		/// </summary>
		internal bool showFirstSlide(SlideContainer container)
		{
			Slide slide = getSlideToStartWith(container);

			// Null means the container has no non-floorplan slide and no floorplan with children.
			if (slide == null)
			{
				return false;
			}

			var success = false;
			config = new HoloConfig(modelLoader, newDownloadQueue());
			config.onCreateCommandForNode = createCommandDelegate;
			success = showSlide(slide);

			setupFlyingMenuContainer();
			// A headset gets the network factory instead of a HUD; otherwise the 2D HUD appears
			// only outside stereo mode.
			if (VRHelper.IsHmd())
			{
				HolobuilderNetworkFactory.instance(true);
			}
			else if (!instance.stereoMode)
			{
				show2dHUD();
			}

			gameObject.aEx_GetOrAddComponent<KeyboardInputControl>();

			if (success)
			{
				SystemHelper.setWindowTitle("Project " + project.name + " (ID: " + project.id + ")");
			}

			return success;
		}

		/// <summary>
		/// Walks the slides in order. A floorplan with children yields its first child, an empty
		/// floorplan is skipped, and the first non-floorplan slide is returned as it is. Example:
		/// [empty floorplan, floorplan(A, B)] gives A, while [logo, floorplan(A)] gives logo.
		/// </summary>
		private static Slide getSlideToStartWith(SlideContainer container)
		{
			foreach (Slide slide in container.slides)
			{
				if (slide.isFloorplanSlide())
				{
					//found floorplan, load first child!
					if (!slide.slideNodes.isNullOrEmpty())
					{
						return slide.slideNodes.First(); //load first floorplan child
					}
				}
				else
				{
					return slide; //load first non floorplan (e.g. logo screen)
				}
			}
			return null;
		}

		/// <summary>
		/// Shows the radial menu only if it isn't already a modifier of the screen, so repeated
		/// calls do not stack menus; the controller is enabled every time.
		/// </summary>
		private void setupFlyingMenuContainer()
		{
			var flyingMenuContainer = getFlyingMenuContainer();
			var flyingMenuContainerUi = flyingMenuContainer.aEx_GetOrAddComponent<SimpleUiScreen>();
			if (flyingMenuContainerUi.getCurrentUiModifier<FlyingRadialMenu>() == null)
			{
				flyingMenuContainerUi.show(ScriptableObject.CreateInstance<FlyingRadialMenu>());
			}
			flyingMenuContainer.aEx_GetOrAddComponent<FlyingMenuController>().setEnabled(true);
		}

		/// <summary>
		/// Parses slides.json into slideContainer and returns false if that yields null. When the
		/// data-model update reports a change, the migrated container is written back to the same
		/// file.
		/// </summary>
		private bool loadSlideJson(Project p, FileX targetProjectFolder)
		{
			var jsonFile = targetProjectFolder.getChild("slides.json");
			slideContainer = jsonFile.loadJsonFile<SlideContainer>();
			if (slideContainer == null)
			{
				return false;
			}

			//doing project version updates if needed. do not remove this when changing server builds!
			if (slideContainer.updateToLatestDatamodel(p))
			{
				IO.saveToJsonFile(slideContainer, jsonFile);
			}

			return true;
		}

		/// <summary>
		/// Does not read slides.json: slideContainer must already be assigned by the caller before
		/// this runs. The result of showFirstSlide is discarded.
		/// </summary>
		internal void showHoloProjectV2(Project project, FileX targetFolder)
		{
			this.project = project;
			currentHoloFolder = targetFolder;
			showFirstSlide(slideContainer);
		}

		private void show2dHUD()
		{
			// Without a screen handed in, the HUD has its own: the child "Holo2dHUD", which stereo mode removes.
			if (ui == null) ui = gameObject.aEx_GetOrAddChild("Holo2dHUD").aEx_GetOrAddComponent<SimpleUiScreen>();
			var player = new PlayerMode2dHUD(this);
			ui.show(player);
		}

		public GameObject getFlyingMenuContainer()
		{
			return gameObject.aEx_GetOrAddChild("FlyingMenuContainer");
		}

		/// <summary>
		/// Sensors are turned off first; in stereo mode the useSensors setter ignores this with a
		/// warning. The head rotation is then reset, the odometry tracker removed and the camera
		/// preview switched off, which also stops the webcam. Only after that are the children and
		/// the GameObject destroyed and instance cleared.
		/// </summary>
		internal void closeHolo()
		{
			//turn of odometry
			useSensors = false;

			UserHead.transform.localRotation = Quaternion.identity;

			OdometryTracker.instance(false).aEx_RemoveFromParent();

			showCameraPreview = false;

			//destroy everything
			gameObject.aEx_destroyAllChildren();
			gameObject.aEx_destroy();
			instance = null;

			// Runs after the destroys so assets that only the destroyed objects referenced can be
			// released.
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Destroys the active slide's object together with its children and sprite texture; it
		/// needs an active slide whose object has been created.
		/// </summary>
		internal void cleanUpGO()
		{
			activeSlide.createdSlideObject.aEx_destroyAllChildren();
			activeSlide.createdSlideObject.aEx_DestroySpriteTexture();
			activeSlide.createdSlideObject.aEx_destroy();
		}


		/// <summary>
		/// The switch itself: it records history, broadcasts the leave event and, if the floorplan
		/// changes, the floorplan event. It then loads the slide object, applies player state and
		/// camera, broadcasts the enter event and defers neighbour preloading. Load exceptions are
		/// logged and the method still returns true; only a null slide or the already active slide
		/// return false.
		/// </summary>
		private bool showSlide(Slide slide)
		{
			// Set on every call because this shared config must show what it loads; neighbour
			// preloads use a separate config with show off.
			config.show = true;
			if (slide == null)
			{
				Log.e("Passed slide was null, cant show slide");
				return false;
			}

			if (activeSlide != null)
			{
				if (activeSlide == slide)
				{
					Log.e("Cant switch to already active slide");
					return false;
				}

				slideHistory.Push(activeSlide);
			}
			//broadcast all events and interested subscribes
			EventBus.Broadcast(EVENT_LEFT_OLD_SLIDE, activeSlide);
			// Runs before activeSlide is reassigned, so it compares the new slide's floorplan with
			// the floorplan of the slide being left.
			if (slide.getParentFloorplan() != getActiveFloorplanSlide())
			{
				EventBus.Broadcast(EVENT_FLOORPLAN_CHANGED, slide);
			}

			// Assigned before loadSlide so that code running during the load sees the new slide as
			// active.
			activeSlide = slide;

			try
			{
				LoadProjectExtension.loadSlide(activeSlide, config, currentHoloFolder, gameObject);

				slide.createdSlideObject.aEx_SetActive(true);
				//switch follows changes to slide handling! --------

				switch (slide.markerType)
				{
					// 360 slides show the flying menu only in stereo mode, while 2D and 3D slides
					// hide it; any other marker type leaves it as it was.
					case "TYPE_SPHERE":
						getFlyingMenuContainer().aEx_SetActive(instance.stereoMode);
						break;
					case "TYPE_2D":
						getFlyingMenuContainer().SetActive(false);
						break;
					case "TYPE_3D":
						getFlyingMenuContainer().SetActive(false);

						break;
				}
			}
			catch (Exception e)
			{
				Log.e("failed loadSlide: " + e);
			}

			setPlayerStateForSlide(slide);


			applyCamRotationAndFovFromSlide(slide);






			EventBus.Broadcast(EVENT_ENTERED_NEW_SLIDE, slide);
			

			// Neighbour preloading goes through MonoCommandFactory instead of running inline, so
			// the visible slide is set up before background loads are queued.
			MonoCommandFactory.execOnNextFrame(this, () =>
			{
				loadAssetsForNeighbourSlidesOf(slide);
			}, 1, 1f, 5f);

			return true;
		}


		/// <summary>
		/// Sets the sensor, tracking, preview and touch components for one of three slide kinds:
		/// 360, AR without a marker, or AR with a marker. Any other kind is only logged and leaves
		/// the current state unchanged.
		/// </summary>
		private void setPlayerStateForSlide(Slide activeSlide)
		{
			if (activeSlide.is360Slide())
			{
				useRotationViaTouch = true;
				useManualMarkerPlacement(false);
				showMarker3dModel = true;
				showCameraPreview = false;
				useOdometryTracking = false;
				useMarkerTracking = false;
				useMarkerSpawnedInFov(false);
			}
			else if (activeSlide.isArWithoutMarkerSlide())
			{
				useSensors = false;
				useOdometryTracking = true;
				
				activeSlide.createdSlideObject.aEx_GetOrAddComponent<ObjectGrabber>(); 

				// The tracker state is read back after it was requested; if it isn't enabled, the
				// gyroscope takes over as the orientation source.
				if (!useOdometryTracking) //something fails to be initialized or unsupported
				{
					Log.e("Odometry tracker not working, fallback to sensors");
					useSensors = true;
				}
				useMarkerTracking = false;
				// Touch rotation is used only when sensors are off, so the two never drive the
				// rotation together here.
				useRotationViaTouch = !useSensors;

				showCameraPreview = true;

				useMarkerSpawnedInFov(true);
				
				useManualMarkerPlacement(true);
			}
			else if (activeSlide.isArWithMarkerSlide())
			{
				useManualMarkerPlacement(false);
				showMarker3dModel = true;
				
				showCameraPreview = true;

				useOdometryTracking = true;
				useSensors = false;

				useRotationViaTouch = false;

				useMarkerTracking = true;

				useMarkerSpawnedInFov(true);
			}
			else
			{
				Log.e("Can't handle slide: markerType=" + activeSlide.markerType +
				", slideType=" + activeSlide.slideType);
			}
		}

		/// <summary>
		/// AR slides reset the virtual camera FOVs. 360 slides take their rotation from the stored
		/// camera if there is one, otherwise from savedCamRot, otherwise zero. Outside a headset
		/// they also set the FOV, which is 80 unless the stored camera has its own.
		/// </summary>
		private void applyCamRotationAndFovFromSlide(Slide slide)
		{
			if (slide.isArSlide())
			{
				UserHead.resetVirtualCamFovs();
			}

			if (slide.is360Slide())
			{
				//reset old camera rotation
				if (slide.camera != null)
				{
					// Converts the stored rotation into Unity's coordinate system; its Euler x is
					// used as pitch and y as yaw.
					var q = CoordSysConvMath.fromWebToUnityQuat4(slide.camera.rotation);
					Vector3 angles = q.eulerAngles;
					applyCamRotFrom360Slide(slide, angles.x, angles.y);
				}
				else if (slide.savedCamRot != null)
				{
					applyOldCamRotFrom360Slide(slide);
				}
				else
				{
					applyCamRotFrom360Slide(slide, 0, 0);
				}

				if (!VRHelper.IsHmd())
				{
					float fov = 80f;
					if (slide.camera != null)
					{
						fov = slide.camera.fov;
					}
					UnityEngine.Camera.main.fieldOfView = fov;
				}
			}
		}

		private bool applyOldCamRotFrom360Slide(Slide slide)
		{
			// -57.29578 is -180/π, which turns a yaw in radians into degrees with the sign
			// flipped; for example 1.0 gives -57.3. Pitch is reset to 0.
			float rollLeftRight = slide.savedCamRot.y * -57.29578f;
			
			return applyCamRotFrom360Slide(slide, 0, rollLeftRight);
		}

		/// <summary>
		/// Replaces the touch rotation of the rotation fuser with the requested pitch and yaw. It
		/// returns false, changing nothing, for slides that aren't 360.
		/// </summary>
		private bool applyCamRotFrom360Slide(Slide slide, float pitchUpDown, float rollLeftRight)
		{
			if (!slide.is360Slide())
			{
				Debug.LogWarning("applyCamRotFrom360Slide called on a non 360 slide! slide.slideType=" + slide.slideType);
				return false;
			}

			var rF = RotationFuser.instance(true);
			
			//try to compensate gyro drift
			if (useSensors)
			{
				pitchUpDown = 0;
				Vector3 gyro = rF.gyroRotation.eulerAngles;
				
				rollLeftRight -= gyro.y;
			}

			rF.resetTouchRotation();
			rF.OnTouchRotationUpdate(pitchUpDown, rollLeftRight);
			
			return true;
		}

		public void loadThumnailForSlide(Slide s, Action<FileX> onLoaded)
		{
			s.loadThumnailForSlide(currentHoloFolder, onLoaded);
		}

		public void loadBrandingLogo(Branding b, int slideId, Action<FileX> onLoaded)
		{
			b.loadBrandingLogo(slideId, currentHoloFolder, onLoaded);
		}

		/// <summary>
		/// Installed as config.onCreateCommandForNode. If the command value parses as JSON
		/// instructions, the click plays an animation; otherwise the click runs executeCommand with
		/// this node's object and extract folder, captured when the delegate is created.
		/// </summary>
		private UnityAction createCommandDelegate(Node n, FileX extractTo, GameObject nodeObj)
		{
			var cmd = n.command;

			var jsonInstructions = cmd.valueIsJsonInstructions();
			if (jsonInstructions != null)
			{
				AnalyticsHelper.TrackEvent("Command", "exec", "AnimatedInfoText");
				return AnimationController.createAnimationForJsonCommand(jsonInstructions, nodeObj);
			}
			return () =>
			{
				executeCommand(cmd, nodeObj, extractTo);
			};
		}


		/// <summary>
		/// In stereo mode, commands that shouldEnableOnClickInStereoMode rejects are dropped before
		/// dispatch. Unknown command names are only logged.
		/// </summary>
		public void executeCommand(HoloCommand command, GameObject goWithCommand, FileX extractTo)
		{
			AnalyticsHelper.TrackEvent("Command", "exec", command.name);
			if (instance.stereoMode)
			{
				if (!shouldEnableOnClickInStereoMode(command))
				{
					return;
				}
			}

			switch (command.name)
			{
				case "gotoSlide":
					gotoSlide(command.value.getGotoCmdTargetSlideId());
					break;
				case "openUrl":
					ShareHelper.openUrl(command.value.url);
					break;
				case "showInfoText":
					DialogHelper.showInfo("Info", command.value.info, "Close", activeSlide.createdSlideObject, false, null, goWithCommand);
					break;
				case "showWarningText":
					DialogHelper.showWarning("Warning", command.value.warningText, "Close", activeSlide.createdSlideObject, false, null, goWithCommand);
					break;
				case "showHide":
					foreach (string groupId in command.value.groupIDs)
					{
						showHideGroupNode(groupId);
					}
					break;
				case "attachFile":
					// The file name arrives through a callback, and the file is then looked up
					// under the project folder and shown beside the clicked object.
					command.getFileNameForCommandFile(fileName =>
					{
						ShowFileHelper.showFile(currentHoloFolder.getChild(fileName), goWithCommand);
					});
					break;
				case "sendMail":
					ShareHelper.sendMail(command.value.mailAddress);
					break;
				case "callNumber":
					Application.OpenURL("tel:" + command.value.telNumber);
					break;
				case "addSound":
					playAudioCommand(command, extractTo, goWithCommand);
					break;
				default:
					Log.e("Can't handle command " + command.name);
					break;
			}
		}

		/// <summary>
		/// Image files open in an overlay attached to the clicked object, and everything else goes
		/// to ShareHelper.openFile; the bool is the result of whichever path was taken.
		/// </summary>
		private static class ShowFileHelper
		{
			public static bool showFile(FileX fileToShow, GameObject goToAttachTo)
			{
				//check if image and use inbuildbox, else try to open it via os
				if (isImageFile(fileToShow))
				{
					return showImageIn3dSpace(goToAttachTo, fileToShow);
				}

				//default: try to open via os (does not work on iOS/cardboard)
				return ShareHelper.openFile(fileToShow);

			}

			/// <summary>
			/// The image is added to the overlay content at the given height, 300 by default.
			/// </summary>
			private static bool showImageIn3dSpace(GameObject goToAttachTo, FileX fileToShow, int imgHeight = 300)
			{
				DialogBoxOverlay.showOverlay((ui, f, v) =>
				{
					v.aEx_addChild(f.newImage(fileToShow.path, imgHeight:imgHeight));
				}, "Close", goToAttachTo:goToAttachTo);
				return true;
			}

			private static bool isImageFile(FileX fileToShow)
			{
				//we can not only filter by ending cause the FileX.path wont have the 
				//corrct ending if it was loaded with getFileToShowForIndex(scn,path)

				//so to check if its not a video or something else, just load the first few
				//bytes that are unique for each filetype sequence.
				//see: http://stackoverflow.com/questions/8473838/how-to-check-if-a-file-is-a-valid-image-file
				using (var fileData = fileToShow.getFileStream())
				{
					return MimeFileTypeHelper.IsImage(fileData);
				}
			}
		}

		/// <summary>
		/// Gives false for a null command and for openUrl, sendMail and callNumber. attachFile
		/// passes only when its file type is in validImageExtensions, so "png" is true and "pdf" is
		/// false. Every other name is allowed.
		/// </summary>
		public static bool shouldEnableOnClickInStereoMode(HoloCommand command)
		{

			if (command == null)
			{
				return false;
			}

			switch (command.name)
			{
				case "openUrl":
					return false;
				case "attachFile":
					if (validImageExtensions.Contains(command.value.fileType))
					{
						return true;
					}
					return false;
				case "sendMail":
					return false;
				case "callNumber":
					return false;
				default:
					return true;
			}
		}


		/// <summary>
		/// Works as a toggle per node: a SoundPlayer child is reused, and a click while it plays
		/// only stops it. Otherwise the player is configured with the repeat, autoplay and URL
		/// values and the resolved local file name. playSound is called directly only when autoplay
		/// is off.
		/// </summary>
		private static void playAudioCommand(HoloCommand c, FileX extractTo, GameObject nodeObj)
		{
			GameObject go = nodeObj.aEx_GetOrAddChild("SoundPlayer");
			SoundPlayer sp = go.aEx_GetOrAddComponent<SoundPlayer>();

			if (sp.isPlaying())
			{
				sp.stopSound();
				return;
			}
			
			c.getFileNameForCommandFile(fallbackFileName =>
			{
				FileX audioFile = extractTo.getChild(fallbackFileName, false);
				sp.config(c.value.repeat, c.value.autoplay, c.value.urlToAudio, extractTo, fallbackFileName);

				AnalyticsHelper.TrackEvent("Command", "exec", "PlaySound");

				if (!c.value.autoplay)
				{
					sp.playSound();
				}
			});
		}

		/// <summary>
		/// Flips the visibility of the outermost group node with this id in the active slide; an id
		/// that isn't found is ignored.
		/// </summary>
		private void showHideGroupNode(string groupId)
		{
			Node groupNode = activeSlide.getOuterGroupNode(groupId);
			if (groupNode != null)
			{
				groupNode.setGroupVisibility(!groupNode.getGroupVisibility());
			}
		}

		/// <summary>
		/// Resolves the id in the whole container; a null result makes the switch return false.
		/// </summary>
		private void gotoSlide(long sId)
		{
			switchToSlideWithSimilarTimestampToCurrentSlide(LoadProjectExtension.getSlideForId(slideContainer, sId));
		}


		/// <summary>
		/// Closes any floorplan overlay first. When the target is a time-travel parent and the
		/// current slide has a valid timestamp, it switches to the target's variant with the
		/// closest timestamp instead.
		/// </summary>
		public bool switchToSlideWithSimilarTimestampToCurrentSlide(Slide slideToSwitchTo)
		{
			if (slideToSwitchTo == null)
			{
				return false;
			}
			destroyFloorplanGameobject();
			if (slideToSwitchTo.isTimetravelParent() && activeSlide.hasValidTimeStamp())
			{
				Slide timestampMatch = LoadProjectExtension.getSlideWithSimilarTimestamp(slideToSwitchTo, activeSlide);

				// If the closest match is the current slide itself, the original target is kept,
				// because switchToSlideX refuses to switch to the active slide.
				if (timestampMatch != activeSlide)
				{
					slideToSwitchTo = timestampMatch;
				}
			}

			var success = switchToSlideX(slideToSwitchTo);

			return success;
		}

		/// <summary>
		/// Returns false for null, for the active slide or on an exception. A floorplan with
		/// children redirects to its first child, so switching to floorplan(A, B) shows A. The old
		/// slide fades out only after the new one showed successfully.
		/// </summary>
		public bool switchToSlideX(Slide slideToSwitchTo)
		{
			if (slideToSwitchTo == null)
			{
				return false;
			}
			destroyFloorplanGameobject();
			var switched = false;
			try
			{
				Slide oldSlide = activeSlide;

				if (oldSlide == slideToSwitchTo)
				{
					Debug.LogWarning("cant switch to already current slide");
					return false;
				}

				Slide target = slideToSwitchTo;

				if (slideToSwitchTo.isFloorplanSlide() && !slideToSwitchTo.slideNodes.isNullOrEmpty())
				{
					target = slideToSwitchTo.slideNodes[0]; //first floorplan subslide which a floorplan links to!
				}

				switched = showSlide(target);
				if (switched)
				{
					fadeOudOldSlide(oldSlide);
				}
			}
			catch (Exception e)
			{
				Log.e("switchToSlideX: " + e);
			}

			return switched;
		}

		/// <summary>
		/// Finds the slide's object as a direct child named after slideName.
		/// </summary>
		private void enableCurrentScene(bool enable)
		{
			gameObject.aEx_GetChild(activeSlide.slideName).aEx_SetActive(enable);
		}

		/// <summary>
		/// Animates out the first child of the old slide's object. Outside a headset that content
		/// is moved under the camera and the wrapper is destroyed at once. With a headset the
		/// wrapper stays until cleanUpSlide removes it. Content is shrunk to 80%, so a scale of 1
		/// becomes 0.8, before the fade begins.
		/// </summary>
		private static bool fadeOudOldSlide(Slide slideToFadeOut)
		{

			if (slideToFadeOut == null || slideToFadeOut.createdSlideObject == null)
			{
				return false;
			}

			var slideContent = slideToFadeOut.createdSlideObject.aEx_GetChild(0);

			// Runs when the fade ends: it destroys the content, destroys the wrapper if it still
			// exists and unloads unused assets.
			Action cleanUpSlide = () =>
			{
				slideContent.aEx_destroy();


				if (slideToFadeOut.createdSlideObject != null)
				{
					slideToFadeOut.createdSlideObject.aEx_destroy();
					slideToFadeOut.createdSlideObject = null;
				}
				Resources.UnloadUnusedAssets();
			};

			//without this. things go wrong in mono if loaded from marker and tapped to next slide
			if (!VRHelper.IsHmd())
			{
				slideContent.transform.parent = UnityEngine.Camera.main.transform;
				slideToFadeOut.createdSlideObject.aEx_destroy();

				slideToFadeOut.createdSlideObject = null;
			}



			slideContent.transform.localScale *= 0.8f;
			slideContent.AddComponent<SlideFadeOutAnimation>().onFadeOutComplete = cleanUpSlide;

			return true;
		}

		/// <summary>
		/// Cancels pending preloads, then queues in order: the next slide in the container, each
		/// slide that a node's gotoSlide command points to, and the previous slide.
		/// </summary>
		[Obsolete("Will not work correctly at the moment because it uses .getNextSlide and .getPreviousSlide")]
		private void loadAssetsForNeighbourSlidesOf(Slide currentSlide)
		{
			//pass onlyDownload=true, this prevents showing the slide downloaded!
			var onlyDownload = new HoloConfig(config.modelLoader, newDownloadQueue());
			onlyDownload.show = false;

			clearExistingDownloadCacheTasks();
			//load new precache... (3d mostly)
			downloadSlidesTasks.addTask(() => LoadProjectExtension.loadSlide(slideContainer.slides.getNextSlide(currentSlide), onlyDownload, currentHoloFolder));

			foreach (var childNode in currentSlide.nodes)
			{
				var targetSlide = getTargetSlideInGotoCommand(childNode.command);
				if (targetSlide != null)
				{
					downloadSlidesTasks.addTask(() => LoadProjectExtension.loadSlide(targetSlide, onlyDownload, currentHoloFolder));
				}
			}

			downloadSlidesTasks.addTask(() => LoadProjectExtension.loadSlide(slideContainer.slides.getPreviousSlide(currentSlide), onlyDownload, currentHoloFolder));
		}

		/// <summary>
		/// Each call makes a new queue on the upload helper's download scheduler, so display and
		/// preloading don't share a queue.
		/// </summary>
		private static TaskQueue<bool> newDownloadQueue()
		{
			return new TaskQueue<bool>(HoloUploadHelper.instance(true).getDownloadScheduler());
		}

		private void clearExistingDownloadCacheTasks()
		{
			downloadSlidesTasks.AbortAndCancelAllTasks();
		}

		/// <summary>
		/// Returns the target only for commands named gotoSlide that carry a value; everything else
		/// gives null.
		/// </summary>
		private Slide getTargetSlideInGotoCommand(HoloCommand command)
		{
			if (command == null || command.value == null)
			{
				return null;
			}

			if (!command.name.Equals("gotoSlide"))
			{
				return null;
			}
			return LoadProjectExtension.getSlideForId(slideContainer, command.value.getGotoCmdTargetSlideId());
		}
		

		/// <summary>
		/// show previous slide in floorplan
		/// </summary>
		public bool hasPreviousSlide()
		{
			return getPreviousSlidesToShow() != null;
		}

		/// <summary>
		/// A missing previous slide or a failed switch makes the device vibrate once and returns
		/// false.
		/// </summary>
		public bool switchToPreviousSlide()
		{
			var prevSlide = getPreviousSlidesToShow();
			if (!switchToSlideWithSimilarTimestampToCurrentSlide(prevSlide))
			{
				CommandDeviceVibrate.vibrateOnce();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Navigation here runs through the active floorplan's slideNodes rather than the whole
		/// container, and there is none without a floorplan.
		/// </summary>
		public bool hasNextSheet()
		{
			return GetNextSlideToShow() != null;
		}

		public bool switchToNextSlide()
		{
			Slide nextSlide = GetNextSlideToShow();

			if (!switchToSlideWithSimilarTimestampToCurrentSlide(nextSlide))
			{
				CommandDeviceVibrate.vibrateOnce();
				return false;
			}

			return true;
		}

		private Slide GetNextSlideToShow()
		{
			//first find the current slide in current floorplan as they are perfectly matching

			//then jump to the closest timestamp if <start is at timetravel
			Slide fp = getActiveFloorplanSlide();
			if (fp == null)
			{
				return null;
			}
			return fp.slideNodes.getNextSlide(activeSlide);
		}

		private Slide getPreviousSlidesToShow()
		{
			Slide fp = getActiveFloorplanSlide();

			if (fp == null)
			{
				return null;
			}
			return fp.slideNodes.getPreviousSlide(activeSlide);
		}

		/// <summary>
		/// Returns false when the history is empty. Otherwise it switches back to the most recent
		/// slide and then discards the entry that this switch pushed.
		/// </summary>
		public bool jumpBackInSlideHistory()
		{
			if (slideHistory.Count < 1)
			{
				return false;
			}

			Slide s = slideHistory.Pop();
			// Example: history [A] with B active. Pop gives A, the switch pushes B, and the second
			// Pop removes B, so the history ends empty.
			bool success = switchToSlideX(s);

			//remove previous switch from stack -> the switch pushed it again, so the next pop would return it
			Slide s2 = slideHistory.Pop();

			return success;
		}


		/// <summary>
		/// The getter reports the odometry tracker's enabled state. Turning it off disables the
		/// webcam source and the tracker, then lets turnOfCameraHardwareIfPossible check the
		/// camera.
		/// </summary>
		public bool useOdometryTracking
		{
			get
			{
				return OdometryTracker.instance(false).isEnabled();
			}
			set
			{

				if (value)
				{
					Log.e("useOdometryTracking");
					return;
				}


				initWebCamBackgroundBackgroundIfNeeded(value);

				OdometryTracker.instance(value).setEnabled(value);

				turnOfCameraHardwareIfPossible();
			}

		}

		public bool useMarkerTracking
		{
			get
			{
				return false;
			}
			set
			{

				if (value)
				{
					Log.e("useMarkerTracking");
					return;
				}

				initWebCamBackgroundBackgroundIfNeeded(value);
				turnOfCameraHardwareIfPossible();

				if (value)
				{
					Debug.LogWarning("useMarkerTracking NotImplementedException");
				}
			}

		}

		public bool useMarkerSpawnedInFov(bool spawnMarkerInFov)
		{
			if (spawnMarkerInFov)
			{
				Debug.LogWarning("useMarkerSpawnedInFov NotImplementedException");

			}

			return false;
		}

		public bool useManualMarkerPlacement(bool enableManualPlacement)
		{
			if (enableManualPlacement)
			{
				Debug.LogWarning("useManualMarkerPlacement NotImplementedException");
			}

			return false;
		}

		/// <summary>
		/// Creates the rotation fuser when enabling and switches touch rotation and zoom together.
		/// The fuser's own state is then recomputed from both inputs.
		/// </summary>
		public bool useRotationViaTouch
		{
			get
			{
				return RotationByTouchV2.instance(false).isEnabled();
			}
			set
			{
				RotationFuser.instance(value); //init instance in figure
				RotationByTouchV2.instance(value).setEnabled(value);
				ZoomableV2.instance(value).setEnabled(value);


				updateRotationFuserState();
			}

		}

		/// <summary>
		/// Reads true only on devices with a gyroscope whose controller is enabled. Turning sensors
		/// off is refused while stereo mode is on.
		/// </summary>
		public bool useSensors
		{
			get
			{
				return SystemInfo.supportsGyroscope && GyroControllerV3.instance(false).isEnabled();
			}
			set
			{
				if (!value && stereoMode)
				{
					Debug.LogWarning("Will not turn of sensors while cardboard mode is active");
					return;
				}

				RotationFuser.instance(value); //init instance in figure

				GyroControllerV3.instance(value).setEnabled(value);

				updateRotationFuserState();
			}

		}

		/// <summary>
		/// The fuser runs while either input is on; for example sensors off and touch on keeps it
		/// enabled, and both off disables it.
		/// </summary>
		private void updateRotationFuserState()
		{
			//disable component if not needed
			if (!useSensors && !useRotationViaTouch)
			{
				RotationFuser.instance(false).setEnabled(false);
			}
			else
			{
				RotationFuser.instance(true).setEnabled(true);
			}
		}

		/// <summary>
		/// The getter is true if any object tagged MarkerUiTag is active. The setter toggles only
		/// tagged objects whose parent is active in the hierarchy, and exceptions are logged rather
		/// than thrown.
		/// </summary>
		public bool showMarker3dModel
		{
			get
			{
				return SimpleUiExtensions.aEx_FindGameObjectsWithTagSmart("MarkerUiTag").Any(go => go.activeInHierarchy);
			}
			set
			{

				try
				{
					GameObject[] gos = SimpleUiExtensions.aEx_FindGameObjectsWithTagSmart("MarkerUiTag");
					if (gos != null && gos.Length > 0)
					{
						foreach (GameObject go in gos)
						{
							if (go.aEx_GetParent().activeInHierarchy)
							{
								go.SetActive(value);
							}
						}
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

		}

		/// <summary>
		/// Sets the webcam source and the AR background to the given value, then turns the camera
		/// off if no preview or tracking still needs it.
		/// </summary>
		public bool showCameraPreview
		{
			get
			{
				return ARBackground.instance(false).isEnabled();
			}
			set
			{
				initWebCamBackgroundBackgroundIfNeeded(value);
				ARBackground.instance(value).setEnabled(value);

				turnOfCameraHardwareIfPossible();
			}

		}

		/// <summary>
		/// The webcam is disabled only when preview, odometry and marker tracking are all off.
		/// </summary>
		private void turnOfCameraHardwareIfPossible()
		{
			if (!showCameraPreview && !useOdometryTracking && !useMarkerTracking)
			{
				WebCamSource.instance(false).setEnabled(false);
			}
		}

		private static void initWebCamBackgroundBackgroundIfNeeded(bool startWebCam)
		{
			WebCamSource.instance(startWebCam).setEnabled(startWebCam);
		}



		/// <summary>
		/// The view is switched first, so that when leaving stereo mode the useSensors = false
		/// below isn't blocked by the stereo guard in that setter. Entering forces sensors on,
		/// resets touch rotation and destroys the 2D HUD, while leaving rebuilds the HUD. The auto
		/// cursor clicker follows the same value.
		/// </summary>
		public bool stereoMode
		{
			get
			{
				return StereoView.instance(false).isEnabled();
			}
			set
			{
				StereoView.instance(value).setEnabled(value);


				#region hud2d

				if (value)
				{
					useSensors = true;
					resetPossibleTouchRotation();
					gameObject.aEx_GetChild("Holo2dHUD").aEx_destroy();
				}
				else
				{
					useSensors = false;
					show2dHUD(); //comes with monobilecontrols component
				}
				#endregion


				HandsfreeClick.useAutoCursorClicker(value);
			}

		}

		private void resetPossibleTouchRotation()
		{
			//reset touchrotation. without this. when launching cardboard, holo will rotate outside view,
			//also there is a bug in unity OAS that causes the camera to rotate 180 deg forever
			//caused by initial 180 deg yaw rotation. would be better fixed by fixing rotationByTouch class
			var r = Camera.main.gameObject.GetComponent<RotationFuser>();
			if (r != null) r.resetTouchRotation();
		}

		/// <summary>
		/// Gets or creates the Floorplan child and closes it, so no overlay survives a slide switch
		/// and the current scene is enabled again.
		/// </summary>
		void destroyFloorplanGameobject()
		{
			GameObject fpWrapper = instance.gameObject.aEx_GetOrAddChild("Floorplan");
			closeFloorplan(fpWrapper);
		}
		
		
		/// <summary>
		/// Hides the flying menu and the current scene, freezes camera rotation and shows the
		/// floorplan sprite once the plan image is downloaded. A null slide does nothing.
		/// </summary>
		internal void showActiveFloorplan(GameObject fpWrapper, Slide floorplanSlide)
		{
			if (floorplanSlide == null)
			{
				return;
			}

			getFlyingMenuContainer().aEx_SetActive(false);
		
			enableCurrentScene(false);

			//disable to prevent rotation
			resetCamComponentsForFloorplan(true);


			showFloorplanSprite(fpWrapper, floorplanSlide.floorplanDetails);
		}

		/// <summary>
		/// Needs at least one floorplan slide in the container and an active floorplan; otherwise
		/// it logs and returns.
		/// </summary>
		internal void showActiveFloorplan(GameObject fpWrapper)
		{
			if (HoloModelExtensions.getFloorplanSlides(slideContainer).isNullOrEmpty() || getActiveFloorplanSlide() == null)
			{
				Log.e("showFirstFloorplan::slide doesn't have floorplan slide");
				return;
			}

			showActiveFloorplan(fpWrapper, getActiveFloorplanSlide());
		}

		/// <summary>
		/// The sprite is built only in the download callback, after the image file is in the
		/// project folder.
		/// </summary>
		private void showFloorplanSprite(GameObject fpWrapper, Floorplan plan)
		{
			plan.downloadFloorplan(currentHoloFolder, floorplanImgFile =>
			{
				setupFloorplanSprite(fpWrapper, plan);
			});

		}

		/// <summary>
		/// Uses the given floorplan without downloading it. The flying menu is hidden even when the
		/// guard below returns early.
		/// </summary>
		internal void showFloorplan(GameObject fpWrapper, Floorplan floorplan)
		{
			getFlyingMenuContainer().aEx_SetActive(false);

			if (HoloModelExtensions.getFloorplanSlides(slideContainer).isNullOrEmpty())
			{
				Log.e("showFirstFloorplan::slide doesn't have floorplan slide");
				return;
			}

			setupFloorplanSprite(fpWrapper, floorplan);
		}

		/// <summary>
		/// Loads the uploaded plan image onto a sprite that the floorplan wrapper owns; the texture
		/// is destroyed when that object is destroyed. height holds the sprite's x extent and width
		/// its y extent, and addHotspotGO uses them in the same pairing.
		/// </summary>
		private void setupFloorplanSprite(GameObject fpWrapper, Floorplan floorplan)
		{
			FileX targetFolder = floorplan.getFloorplanFolder(currentHoloFolder);
			FileX imgPath = floorplan.getUploadedFloorplanFilename(targetFolder);
			GameObject planGo = fpWrapper.aEx_GetOrAddChild("fpImg");
			var sprRenderer = planGo.aEx_GetOrAddComponent<SpriteRenderer>();

			Sprite sprite = IO.loadAsset<Sprite>(imgPath);

			sprRenderer.sprite = sprite;
			sprRenderer.sortingOrder = 1;

			planGo.AddComponent<OnDestroyListener>().onDestroy = () =>
			{
				var texture = sprRenderer.sprite.texture;
				if (texture != null)
				{
					texture.destroy();
				}
			};

			float height = sprRenderer.bounds.size.x;
			float width = sprRenderer.bounds.size.y;

			planGo.transform.localScale = new Vector3(1f, 1f, 1f);


			planGo.aEx_GetOrAddComponent<DragableObjectOldEventSystem>().setEnabled(true);
			// Positioning and hotspots wait for the next update of the wrapper.
			MonoCommandFactory.execOnNextUpdate(fpWrapper, () =>  
			{
				initLocalPos(planGo, height, width);

				if (floorplan.hotspotsV2 != null)
				{
					// The old hotspots are removed first, so calling this again does not duplicate
					// them.
					planGo.aEx_destroyAllChildren();
					foreach (var plan in floorplan.hotspotsV2)
					{
						addHotspotGO(plan, height, width, fpWrapper, planGo);
					}
				}
			});
		}
		/// <summary>
		/// With a floorplan active, the gyro, fuser and touch rotation are disabled. Zoom stays
		/// enabled in both cases, with a 2 to 90 FOV range and its zoom reset.
		/// </summary>
		private static void resetCamComponentsForFloorplan(bool floorplanIsActive)
		{
			//disable unwanted components
			GyroControllerV3.instance(false).setEnabled(!floorplanIsActive);
			RotationFuser.instance(true).setEnabled(!floorplanIsActive);
			RotationByTouchV2.instance(true).setEnabled(!floorplanIsActive);

			var zoom = ZoomableV2.instance(true);
			zoom.setEnabled(true);
			zoom.minFov = 2.0f;
			zoom.maxFov = 90f;
			zoom.resetZoom();

		}

		/// <summary>
		/// Puts the plan in front of the camera, facing the same way. The offset from the camera to
		/// the computed target point is divided by the smaller of the two axis scale factors.
		/// Example: spriteSize (2, 1), width 4 and height 1 give factors 0.5 and 1, so the offset
		/// doubles and the plan sits twice as far away.
		/// </summary>
		private void initLocalPos(GameObject planGO, float height, float width)
		{
			Camera c = UserHead.mainCamera.GetComponent<Camera>();
			Vector3 targetPos;
			Vector2 spriteSize;
			SimpleUiExtensions.calcWorldSpaceCoordsToCenterObject(c, out targetPos, out spriteSize, 0.5f);

			//calc scale
			float scaleFactorX = (spriteSize.x / width);
			float scaleFactorY = (spriteSize.y / height);
			float maxScaleFactor = (scaleFactorX < scaleFactorY) ? scaleFactorX : scaleFactorY;

			//local vector from camera position to targetpos (scaled)
			Vector3 from2TargetLocalVector = targetPos - c.transform.position;
			from2TargetLocalVector *= (1f / maxScaleFactor);

			planGO.transform.localPosition = c.transform.position + from2TargetLocalVector;
			planGO.transform.localRotation = c.transform.rotation;
		}

		/// <summary>
		/// Adds a clickable hotspot icon as a child of the plan. Normalized spot coordinates map
		/// onto the centred extents, so height 4 with x 0.75 gives 3 - 2 = 1. The z offset of -0.1
		/// keeps the icon in front of the plan.
		/// </summary>
		private void addHotspotGO(FloorplanItem spot, float height, float width, GameObject fpWrapper, GameObject planGo)
		{
			GameObject waypointGo = planGo.aEx_addChild(new GameObject("hotspot"), false, false);

			var spriteRenderer = waypointGo.AddComponent<SpriteRenderer>();
			spriteRenderer.sortingOrder = WAYPOINT_SORTING_ORDER;

			Sprite spr = spot.sId.Equals(activeSlide.sId) ? hotspotSpriteActive : hotspotSprite;
			spriteRenderer.sprite = spr;

			// The overlay is closed before gotoSlide runs, which restores the rotation components
			// and the scene.
			waypointGo.aEx_GetOrAddComponent<OnClickCommand>().onClick = a =>
			{
				closeFloorplan(fpWrapper);
				gotoSlide(spot.sId);
			};



			normalizeWPSize(waypointGo, planGo);
			float spriteDepthOffset = -0.1f;
			waypointGo.transform.localPosition = new Vector3(height * spot.x - height / 2f,
				width * spot.y - width / 2f, spriteDepthOffset);
		}

		/// <summary>
		/// Sets the icon size from the average screen dimension divided by the plan's lossy scale
		/// magnitude, then takes 10%. Example: 1920 by 1080 averages to 1500; a unit scale has
		/// magnitude about 1.732, giving about 866 and then 86.6.
		/// </summary>
		private void normalizeWPSize(GameObject go, GameObject fpGo)
		{
			//make wp fill 10% of screen - independent of size!
			float targetScreenSize = ((Screen.height + Screen.width) / 2f);

			targetScreenSize /= fpGo.transform.lossyScale.magnitude;

			targetScreenSize *= 0.1f; //just take 10%!

			var lockToScreen = go.aEx_GetOrAddComponent<LockToScreenSize>();
			lockToScreen.sizeOnScreen = targetScreenSize;
			lockToScreen.maxScaleFactor = 1f;
			lockToScreen.resize();
		}

		/// <summary>
		/// Re-enables the rotation components and destroys the wrapper, with its plan and hotspots.
		/// The flying menu returns in stereo mode and the slide's scene is enabled again.
		/// </summary>
		internal void closeFloorplan(GameObject fpWrapper)
		{
			resetCamComponentsForFloorplan(false);

			fpWrapper.aEx_destroy();

			if (instance.stereoMode)
			{
				getFlyingMenuContainer().aEx_SetActive(true);
			}

			//show 3d scene again
			enableCurrentScene(true);
		}

		private GameObject getFloorplanViewerSingleton()
		{
			return Singleton.aEx_GetOrAddGOSingleton("FloorplanViewer");
		}


	}

	public static class HolobuilderExtensions
	{
		// The extension form of Holobuilder.shouldEnableOnClickInStereoMode (a MonoBehaviour cannot hold extension methods).
		public static bool shouldEnableOnClickInStereoMode(this HoloCommand command)
		{
			return Holobuilder.shouldEnableOnClickInStereoMode(command);
		}
	}

}
