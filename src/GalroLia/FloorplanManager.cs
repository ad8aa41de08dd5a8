/*
 * Shows a floorplan image as a sprite in front of the main camera and overlays one draggable
 * waypoint object for each child slide that has a stored position on that floorplan.
 * setProjContainerTT and setCurrentFloorplan supply the project, container and floorplan slide;
 * then loadFloorplan rebuilds the image and waypoints on the next update. A click on the image
 * creates a new slide at the hit point. A long press on a waypoint drags it, and the new position
 * is written back to the slide as coordinates relative to the image size. waypointListGO links
 * waypoint objects to their slides, and LateUpdate keeps every waypoint inside the image each
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SimpleUi.UI;
using GarroTra;
using CaldaDor.DataModel;
using ObteTia;
using GalroLia.Osc;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Thread = System.Threading.Thread;


namespace GalroLia
{
    /// <summary>
    /// Camera pose, field of view and image position are saved when the component is disabled or
    /// the image is destroyed, so that a later load can restore the same view.
    /// </summary>
    public class FloorplanManager : MonoBehaviour
    {
        /// <summary>
        /// Every waypoint object gets this name; hasAtLeastOneWp and LateUpdate tell waypoints
        /// apart from the image by it, since both carry a drag component.
        /// </summary>
        private string waypointGoName = "Waypoint";
        /// <summary>
        /// Negative until setWaypointFirstScale measures it on the first image load; after that
        /// every waypoint size lock is seeded with it.
        /// </summary>
        private float waypointFirstScale = -1f;

        /// <summary>
        /// Along with maxTimetravelIntervalInH, it decides in time-travel mode whether a waypoint
        /// shows the done icon.
        /// </summary>
        [ReadOnly][NonSerialized] public DateTime timeTravelStartTime = DateTime.MinValue;
        [NonSerialized] public double maxTimetravelIntervalInH = -1;

        private Project project;
        private SlideContainer slideContainer;
        private Slide currentFloorplanSlide;
        private GameObject floorplanImgSpriteGO;

        /// <summary>
        /// Keyed by waypoint object; changePosOnFloorplan uses it to find the slide behind a
        /// dragged waypoint.
        /// </summary>
        private readonly Dictionary<GameObject, Slide> waypointListGO = new Dictionary<GameObject, Slide>();
        private Vector3 lowerBounds;
        private Vector3 upperBounds;
        /// <summary>
        /// Sprite bounds measured before the uniform scale is set, so waypoint local positions and
        /// relative coordinates share these units.
        /// </summary>
        private Vector3 fpSize;
        /// <summary>
        /// Time of the last accepted floorplan click; it starts as DateTime.MinValue, so the first
        /// click always passes the throttle.
        /// </summary>
        private DateTime currentTimeStamp;
        private const double MIN_ELAPSED_TIME_SINCE_LAST_CLICK = 5000;
        private const int WAYPOINT_SORTING_ORDER = 1;
        private const float WAYPOINT_SCALE = 0.2f;

        private const float MIN_LONG_PRESS_DURATION_IN_SEC = 0.35f;
        private int currentTargetFrameRate;

        public Action<Slide, SpriteRenderer> onWaypointClicked;
        public Action<Slide, Slide> onNewSlideAddedOnFloorplan;
        private Sprite hotspotDoneSprite;
        private Sprite hotspotSprite;
        private bool timeTravelMode = false;
        private float aspOfFloorplan;
        private float aspOfScreen;

        /// <summary>
        /// Returns the shared singleton instance, creating one when createIfNull is true.
        /// </summary>
        public static FloorplanManager instance(bool createIfNull)
        {
            return Singleton.instance<FloorplanManager>(createIfNull);
        }

        public GameObject getFloorplanImageGo()
        {
            return floorplanImgSpriteGO;
        }

        public Slide getCurrentFloorplan()
        {
            return currentFloorplanSlide;
        }

	    public bool hasAtLeastOneWp()
	    {
		    // The search skips inactive children; the image also carries a drag component, but the
		    // name filter below drops it.
		    DragableObjectOldEventSystem[] DragableObjectOldEventSystem = transform.GetComponentsInChildren<DragableObjectOldEventSystem>();
		    if (CollectionExtensions.isNullOrEmpty(DragableObjectOldEventSystem))
		    {
			    return false;
		    }
		    var waypoints = DragableObjectOldEventSystem.Where(x => x.gameObject.name.Equals(waypointGoName)).ToList();
		    if (CollectionExtensions.isNullOrEmpty(waypoints))
		    {
			    return false;
		    }
		    return true;
	    }

        private static void assertIsValidSlide(Slide s)
        {
            var parentSlide = s.getParentSlide();
        }

        private void OnDisable()
        {
            // Saves the camera pose and field of view so that resetCamPose and the deferred step
            // in initFloorplan can restore this view later.
            savedCamRotation = UserHead.mainCamera.transform.rotation;
            savedCamPosition = UserHead.mainCamera.transform.position;
            var camGO = UserHead.mainCamera;
            var camera = UserHead.mainCamera.GetComponent<Camera>();
            floorplanKnownFOV = camera.fieldOfView;

            //are we in floorplan? fast hack
            ZoomableV2.instance(false).setEnabled(false);
            Destroy(camGO.gameObject.GetComponent<MoveCamByDrag>());
            // Restores the frame rate that OnEnable saved before lowering it.
            Application.targetFrameRate = currentTargetFrameRate;
        }

        private void OnEnable()
        {
            currentTargetFrameRate = Application.targetFrameRate;
            // While the floorplan is shown, the frame rate is held at 24.
            Application.targetFrameRate = 24;

            // Both icons must be loaded here, before setupAsWaypoint runs, because it assigns one
            // of them to each waypoint.
            hotspotDoneSprite = IO.loadAsset<Sprite>("CaldaDor/Icons/hotspot_check");
            hotspotSprite = IO.loadAsset<Sprite>("CaldaDor/Icons/hotspot_empty");
        }

        private bool handleClickOnFloorplan(PointerEventData e)
        {
            // In 360-camera mode with no camera session, the click starts the connect flow and no
            // waypoint is created.
            if (slideContainer.usingCam360)
            {
                if (OscApi.instance(false) == null || OscApi.instance(false).GetSession() == null)
                {
                    checkUploadAndDownloadQueues();
                    return false;
                }
            }

            if (!this.aEx_isEnabled())
            {
                //do nothing as we clicked the floorplan while it's display is disabled
                return false;
            }

            var clickPosWorld = e.pointerCurrentRaycast.worldPosition;
            // Turns the raycast hit into the image's local space, the same space that waypoint
            // children are positioned in.
            var positionInFloorplan = floorplanImgSpriteGO.transform.InverseTransformPoint(clickPosWorld);
            if (!timeElapsedSinceLastClick())
            {
                return false;
            }
            // The timestamp is set before the slide is built, so any further click in the next
            // five seconds is refused.
            currentTimeStamp = DateTime.Now;
            var waypoint = new Slide(slideContainer);
            waypoint.setDefault360SlideAttributes();

            currentFloorplanSlide.addSlide(waypoint); //just add it to the backend now. its automatically added to the next save/upload (legacy)

            var wpGameObject = new GameObject(waypointGoName);
            floorplanImgSpriteGO.aEx_addChild(wpGameObject, false, false);
            setupAsWaypoint(wpGameObject, waypoint);

            wpGameObject.transform.localPosition = positionInFloorplan;
            
            // Update position in model data with new location
            var relativePos = toRelative(positionInFloorplan, fpSize.x, fpSize.y);
            var float4 = new Float4();
            float4.x = relativePos.x;
            float4.y = relativePos.y;
            float4.z = relativePos.z;
            waypoint.setPositionOnFp(float4, currentFloorplanSlide);
	        // Read after addSlide, so a floorplan that had two nodes names the new one "3. Scene".
	        int amountOfNodes = currentFloorplanSlide.slideNodes.Count;
	        waypoint.slideName = string.Empty + amountOfNodes + ". Scene";

            // Listeners are told about the new slide only when a camera session exists.
            if (OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null)
            {
                onNewSlideAddedOnFloorplan.Invoke(waypoint, currentFloorplanSlide);
            }

            return true;
        }

        private void checkUploadAndDownloadQueues()
        {
            var uploadQueue = HoloUploadHelper.instance(true).getUploadQueue();
            // A confirmation dialog appears only when an upload queue exists and has pending
            // tasks; its confirm button, like the no-pending branch, leads to the connect screen.
            if (!(uploadQueue == null || !uploadQueue.hasPendingTasks()))
            {
                var factory = Singleton.instance<SimpleUiFactory>(false);
                DialogBoxOverlay.showOverlay((ui, df, go) =>
                {
                    var text = factory.newText("Connecting to 360 camera...\nThere are active downloads & uploads which will be canceled!");
                    go.aEx_addChild(text, false, false);
                }, "Stop downloads & uploads", showConnectOscCamScreen, "Cancel");
            }
            else
            {
                showConnectOscCamScreen();
            }
        }

        private void showConnectOscCamScreen()
        {
            var screen = SimpleUiScreen.getOrAddScreen("Connect Cam Info");
            var connectScreen = new ConnectCamInfoUIV2(ui =>
                { ui.saveAndCloseScreen(); });
            screen.show(connectScreen);
        }

        /// <summary>
        /// Must run before loadFloorplan: loading reads the project folder, and each waypoint reads
        /// the time-travel flag when it is built.
        /// </summary>
        internal void setProjContainerTT(Project proj, SlideContainer slideContainer, bool timeTravelMode)
        {
            project = proj;
            this.slideContainer = slideContainer;
            this.timeTravelMode = timeTravelMode;
        }

        internal object getProject()
        {
            return project;
        }

        /// <summary>
        /// Builds a waypoint on an empty object: icon, a drag component that stays off until a long
        /// press, a click callback, size locking, and entries in the lookup map and on the slide.
        /// </summary>
        private void setupAsWaypoint(GameObject go, Slide slide)
        {
            assertIsValidSlide(slide);
            var newSprite = hotspotSprite;
            // Example: with maxTimetravelIntervalInH at 2 and a time difference of 1.5 h, the done
            // icon is shown.
            if (timeTravelMode && slide.calcTimeDiffInHTo(timeTravelStartTime) < maxTimetravelIntervalInH)
            {
                newSprite = hotspotDoneSprite;
            }
            var sprRenderer = go.AddComponent<SpriteRenderer>();
            sprRenderer.sortingOrder = WAYPOINT_SORTING_ORDER;
            sprRenderer.sprite = newSprite;
            var drag = go.AddComponent<DragableObjectOldEventSystem>();
            drag.allowYdrag = false;
            // Dragging stays off until setupPet's long-press handler turns it on, so a plain tap
            // counts as a click and not a drag.
            drag.enabled = false;
            addtoWPList(go, slide);
            var onClickCommand = go.AddComponent<OnClickCommand>();
            onClickCommand.onClick = a =>
            {
                if (onWaypointClicked != null)
                {
                    onWaypointClicked(slide, sprRenderer);
                }
            };
            var pet = go.AddComponent<PointerEventTrigger>();
            // In time-travel mode no long-press handler is attached, so waypoints cannot be moved.
            if (!timeTravelMode)
            {
                setupPet(drag, pet, () =>
                {
                    changePosOnFloorplan(drag);
                    // After a drag ends, the new position is written to the slide and the
                    // container status is updated.
                    slideContainer.updateStatus(project);
                });
            }
            normalizeWPSize(go);

            // Back-reference from the slide to its visual object.
            slide.createdSlideObject = go;
        }

        /// <summary>
        /// AddOrReplace keeps one slide per object, so setting up the same object twice keeps only
        /// the last slide.
        /// </summary>
        private void addtoWPList(GameObject obj, Slide selectedWp)
        {
            assertIsValidSlide(selectedWp);
            waypointListGO.AddOrReplace(obj, selectedWp);
        }

        /// <summary>
        /// Keeps the waypoint at a steady on-screen size, capped by the configured waypoint size
        /// and seeded with the first measured scale once that exists.
        /// </summary>
        private void normalizeWPSize(GameObject go)
        {
            float normalizedScreenSize = getNormalizedScreenSize();
            var lockScale = go.aEx_GetOrAddComponent<LockToScreenSize>();
            lockScale.sizeOnScreen = normalizedScreenSize;
            var maxScaleFactor = JobWalkSettings.getWpSize();
            lockScale.maxScaleFactor = maxScaleFactor;
            if (waypointFirstScale > 0)
            {
                lockScale.setFirstScale(waypointFirstScale);
            }
            lockScale.resize();
        }

        /// <summary>
        /// Example: on a 1920x1080 screen the base is 1500; with a uniform image scale of 0.05 the
        /// lossy-scale magnitude is about 0.0866, giving 1500 / 0.0866 * 0.2, or roughly 3464.
        /// </summary>
        private float getNormalizedScreenSize()
        {
            var height = Screen.height;
            var width = Screen.width;
            var baseRes = (height + width) / 2f;

            var scaleFactor = floorplanImgSpriteGO.transform.lossyScale.magnitude;
            baseRes = baseRes / scaleFactor * WAYPOINT_SCALE;

            return baseRes;
        }

        /// <summary>
        /// A press held for at least 0.35 s turns the drag on and starts it from the current press;
        /// releasing turns it off and runs the callback.
        /// </summary>
        private static void setupPet(DragableObjectOldEventSystem drag, PointerEventTrigger pet,
            Action onGOLongPressedEnd)
        {
            pet.minLongPressDurationInS = MIN_LONG_PRESS_DURATION_IN_SEC;
            pet.onLongPressStart.AddListener(() =>
            {
                drag.enabled = true;
                // Sends OnMouseDown so that the drag starts from the press already under way,
                // without a new touch.
                drag.SendMessage("OnMouseDown");
                CommandDeviceVibrate.vibrateOnce();
            });
            pet.onLongPressEnd.AddListener(() =>
            {
                drag.enabled = false;
                onGOLongPressedEnd.InvokeIfNotNull();
            });
        }

        private bool timeElapsedSinceLastClick()
        {
            var timeElapse = DateTime.Now.Subtract(currentTimeStamp).TotalMilliseconds;
            if (timeElapse < MIN_ELAPSED_TIME_SINCE_LAST_CLICK)
            {
                // The cast applies to the remaining milliseconds and the division is on integers,
                // so 3200 ms left shows "3 s" and anything under 1000 ms shows "0 s".
                int delayInS = (int)(MIN_ELAPSED_TIME_SINCE_LAST_CLICK - DateTime.Now.Subtract(currentTimeStamp).TotalMilliseconds) / 1000;
                Toast.show("Please wait for " + delayInS + " s", 16, 1.5f);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Position of the image, reused by loadNewFloorplanIntoMemory when the view is not
        /// initialised afresh; initLocalPos computes it for a fresh view.
        /// </summary>
        private Vector3 floorplanImageGOlocalPos;
        private Quaternion savedCamRotation;
        private Vector3 savedCamPosition;
        private float floorplanKnownFOV;
        private Quaternion floorplanImageGOlocalRotation;

        /// <summary>
        /// Takes the image's position, then runs OnDisable by hand to save the camera state, then
        /// destroys the image; its destroy listener frees the texture.
        /// </summary>
        internal void destroyFloorplanImageGoAndResetCam()
        {
            floorplanImageGOlocalPos = base.gameObject.aEx_GetChild("FloorplanImage").transform.localPosition;
            floorplanImageGOlocalRotation = base.gameObject.aEx_GetChild("FloorplanImage").transform.rotation;
            OnDisable();
            floorplanImgSpriteGO.aEx_destroy();
        }

        /// <summary>
        /// Maps a centred local position to 0..1 and leaves z unchanged. Example: with width 10, x
        /// = -5 gives 0 and x = 2.5 gives 0.75.
        /// </summary>
        private Vector3 toRelative(Vector3 pos, float width, float height)
        {
            var relPos = pos;
            relPos.x = (relPos.x + width / 2) / width;
            relPos.y = (relPos.y + height / 2) / height;
            return relPos;
        }

        /// <summary>
        /// Inverse of toRelative for x and y: 0.75 * 10 - 5 gives 2.5.
        /// </summary>
        private Vector2 toAbsolute(Vector2 pos, float width, float height)
        {
            var absPos = pos;
            absPos.x = absPos.x * width - width / 2;
            absPos.y = absPos.y * height - height / 2;
            return absPos;
        }

        public void loadFloorplan(bool initFloorplanImgPos = false, Action onTextureLoaded = null)
        {
            // Without a project or a floorplan slide there is no saved view worth restoring, so
            // the view is initialised afresh.
            var shouldForceLocalPos = project == null || currentFloorplanSlide == null;
            if (shouldForceLocalPos)
            {
                initFloorplanImgPos = true;
            }

            if (!initFloorplanImgPos)
            {
                // When the view is kept, the camera goes back to the pose OnDisable saved.
                resetCamPose();
            }
            initFloorplan(initFloorplanImgPos, onTextureLoaded);
        }

        public void setCurrentFloorplan(Slide floorplanSlide)
        {
            currentFloorplanSlide = floorplanSlide;
        }

        private void resetCamPose()
        {
            UserHead.mainCamera.transform.rotation = savedCamRotation;
            UserHead.mainCamera.transform.position = savedCamPosition;
        }

        [Obsolete("use changePosOnFloorplan instead", true)]
        private bool applyAllChangesToTour()
        {
            bool changed = false;
            if (floorplanImgSpriteGO != null)
            {
                var waypoints = transform.GetComponentsInChildren<DragableObjectOldEventSystem>(true).Where(x => x.gameObject.name.Equals(waypointGoName)).ToArray();
                foreach (var dragableObjectOldEventSystem in waypoints)
                {
                    changed = changePosOnFloorplan(dragableObjectOldEventSystem);
                }
            }
            return changed;
        }

        /// <summary>
        /// Writes the waypoint's current relative position to its slide. It returns true only when
        /// an earlier position existed and x or y moved beyond Float4's margin.
        /// </summary>
        private bool changePosOnFloorplan(DragableObjectOldEventSystem waypointGO)
        {
            bool changed = false;
            var slideFromWpGo = getSlideFromWPGO(waypointGO.gameObject);
            if (slideFromWpGo != null)
            {
                var localPos = waypointGO.gameObject.transform.localPosition;
                var posOnFp = toRelative(localPos, fpSize.x, fpSize.y);
                var float4 = new Float4();
                float4.x = posOnFp.x;
                float4.y = posOnFp.y;
                float4.z = posOnFp.z;

                var oldPosInTour = slideFromWpGo.getPositionOnFp(currentFloorplanSlide);
                if (oldPosInTour != null)
                {
                    // Only x and y are compared; z is written but does not count as a change.
                    changed = changed || !Float4.isWithinMargin(oldPosInTour.x, float4.x) ||
                              !Float4.isWithinMargin(oldPosInTour.y, float4.y);
                }
                // The position is written even when nothing changed and even when no earlier
                // position existed.
                slideFromWpGo.setPositionOnFp(float4, currentFloorplanSlide);
            }
            return changed;
        }


        private Slide getSlideFromWPGO(GameObject wpGO)
        {
            if (waypointListGO.ContainsKey(wpGO))
            {
                return waypointListGO[wpGO];
            }
            return null;
        }

        private void initFloorplan(bool initFloorplanPos, Action onTextureLoaded)
        {
            // Removes the old image together with all waypoint objects before a new image is
            // built.
            base.gameObject.aEx_destroyAllChildren(false);

            var floorplanImgFile = currentFloorplanSlide == null ? null : currentFloorplanSlide.floorplanDetails.getFloorplanToShow(project.getProjectFolder());
            // A missing floorplan slide or file stops the load before any image object is created, so
            // floorplanImgSpriteGO still refers to the previous, now destroyed, object.
            if (!floorplanImgFile.isNotNullAndExists())
            {
                Log.e("floorplanImgFile is null or empty: " + floorplanImgFile, null);
                return;
            }

            // A locked file is only logged, and loading goes on.
            if (floorplanImgFile.IsFileLocked())
            {
                Log.e("floorplanImgFile.IsFileLocked", null);
            }

            floorplanImgSpriteGO = base.gameObject.aEx_addChild(new GameObject("FloorplanImage"), false, false);

            // When the image object is destroyed, its sprite texture is destroyed too, so that
            // replaced floorplans release their texture memory.
            floorplanImgSpriteGO.AddComponent<OnDestroyListener>().onDestroy = () =>
            {
                var spriteRenderer = floorplanImgSpriteGO.GetComponent<SpriteRenderer>();
                if (spriteRenderer.sprite != null && spriteRenderer.sprite.texture != null)
                {
                    spriteRenderer.sprite.texture.destroy();
                }
            };
            // The steps below run one update later, in this order: the image must be loaded and
            // scaled before the first waypoint scale is measured, and fpSize must be set before
            // waypoints are placed.
            floorplanImgSpriteGO.execOnNextUpdate(() =>
            {
                //remove old floorplan and replace it with a new one
                loadNewFloorplanIntoMemory(initFloorplanPos, floorplanImgFile);
                onTextureLoaded.InvokeIfNotNull();
                if (waypointFirstScale < 0)
                {
                    setWaypointFirstScale();
                }
                placeAllWaypointsOnFloorplan();
                if (!initFloorplanPos) // not time travel (fp to fp) then
                {
                    //scale floorplan to previous size so that it fits into the screen
                    var camera = UserHead.mainCamera.GetComponent<Camera>();
                    // Restores the zoom that OnDisable recorded, since
                    // resetCamComponentsForFloorplan has just reset it.
                    camera.fieldOfView = floorplanKnownFOV;
                }
            });
        }

        /// <summary>
        /// Projects the image centre to the screen, moves it up by the normalized screen size in
        /// pixels and projects back; the world distance between the two points is the world length
        /// of that many pixels at the image's depth.
        /// </summary>
        private void setWaypointFirstScale()
        {
            var camera = UserHead.mainCamera.GetComponent<Camera>();
            var posWorld = floorplanImgSpriteGO.transform.position;
            var posScreen = camera.WorldToScreenPoint(posWorld);
            var newPosScreen = new Vector3(posScreen.x, posScreen.y + getNormalizedScreenSize(), posScreen.z);
            var newPos = camera.ScreenToWorldPoint(newPosScreen);
            waypointFirstScale = (posWorld - newPos).magnitude;
        }


        private void placeAllWaypointsOnFloorplan()
        {
            if (CollectionExtensions.isNullOrEmpty(currentFloorplanSlide.slideNodes))
            {
                return;
            }
            foreach (var wp in currentFloorplanSlide.slideNodes)
            {
                // Nodes with no stored position on this floorplan get no waypoint object.
                var float4 = wp.getPositionOnFp(currentFloorplanSlide);
                if (float4 == null)
                {
                    continue;
                }

                var wpGameObject = new GameObject(waypointGoName);
                floorplanImgSpriteGO.aEx_addChild(wpGameObject, false, false);
                setupAsWaypoint(wpGameObject, wp);
                // toAbsolute takes a Vector2, so the stored z is dropped and the waypoint sits at
                // local z 0.
                wpGameObject.transform.localPosition = toAbsolute(float4.toVector3(), fpSize.x, fpSize.y);
            }
        }

        private void loadNewFloorplanIntoMemory(bool initFloorplanLocalPos, FileX floorplanImgFile)
        {
            // The sprite is loaded straight from file, here on the main thread.
            var sprite = IO.loadSpriteFromFile(floorplanImgFile);
            var renderer = floorplanImgSpriteGO.AddComponent<SpriteRenderer>();

            renderer.sprite = sprite;
            var boxCollider = floorplanImgSpriteGO.aEx_GetOrAddComponent<BoxCollider>();
            var v = boxCollider.size;
            // A very thin box collider gives the flat sprite a surface for pointer raycasts.
            v.z = 0.01f;
            boxCollider.size = v;


            fpSize = renderer.bounds.size;

            // The pixel size of the texture is stored only when the slide has no size yet; an
            // existing size is kept.
            if (currentFloorplanSlide.floorplanDetails.size == null)
            {
                currentFloorplanSlide.floorplanDetails.size = new FloorplanSize();
                currentFloorplanSlide.floorplanDetails.size.x = sprite.texture.width;
                currentFloorplanSlide.floorplanDetails.size.y = sprite.texture.height;
            }

            // Example: a sprite 20 by 10 units gets scale 0.05, so its longer side measures 1
            // unit.
            var wholeFpScale = 1f / Math.Max(this.fpSize.x, this.fpSize.y);
            floorplanImgSpriteGO.transform.localScale = new Vector3(wholeFpScale, wholeFpScale, wholeFpScale);
            calculateFloorplanBoundaries();

            resetCamComponentsForFloorplan();

            // For a fresh view, the camera is set at the origin looking straight down and the
            // image position is computed for that pose.
            if (initFloorplanLocalPos)
            {
                //gyrocontroller will smooth this out quickly after 1-2 secs
                UserHead.mainCamera.transform.rotation = Quaternion.Euler(90, 0, 0); //Look down!
                UserHead.mainCamera.transform.position = new Vector3();
                var camera = UserHead.mainCamera.GetComponent<Camera>();
                initLocalPos(camera);
            }

            floorplanImgSpriteGO.transform.localPosition = floorplanImageGOlocalPos;
            // The image copies the camera's rotation, so it faces the camera.
            floorplanImgSpriteGO.transform.rotation = UserHead.mainCamera.transform.rotation;

            floorplanImgSpriteGO.aEx_GetOrAddComponent<OnClickCommand>().onClick = e =>
            {
                handleClickOnFloorplan(e);
            };

            // The image itself can be dragged, which pans the floorplan.
            floorplanImgSpriteGO.aEx_GetOrAddComponent<DragableObjectOldEventSystem>().allowYdrag = false;

            setupEventListeners();
        }

        /// <summary>
        /// Gyro and rotation fusion are switched off; touch rotation is switched on because zoom
        /// needs it, and zoom is limited to a field of view from 2 to 90.
        /// </summary>
        private static void resetCamComponentsForFloorplan()
        {
            //are we in floorplan? fast hack
            GyroControllerV3.instance(false).setEnabled(false);
            RotationFuser.instance(true).setEnabled(false);
            RotationByTouchV2.instance(true).setEnabled(true); //needed for zoom
            var zoom = ZoomableV2.instance(true);
            zoom.setEnabled(true);
            zoom.minFov = 2f;
            zoom.maxFov = 90f;
            zoom.resetZoom();
        }

        public void OnDestroy()
        {
            GyroControllerV3.instance(false).setEnabled(false);
            RotationByTouchV2.instance(false).setEnabled(false);
            RotationFuser.instance(false).setEnabled(false);
        }

        /// <summary>
        /// Example: with the camera at the origin looking down, forward is (0,-1,0); if the helper
        /// returns 1, distToFp is -1.1, camera plus forward times distToFp is (0,1.1,0), and
        /// negating it puts the image at (0,-1.1,0), 1.1 below the camera.
        /// </summary>
        private void initLocalPos(Camera cam)
        {
            floorplanImageGOlocalPos = floorplanImgSpriteGO.transform.localPosition;
            var distToFp = -0.1f -
                           SimpleUiExtensions.calcNormalizedDistCamToBgGivenFOV(cam, Mathf.Max(fpSize.x, fpSize.y));

            floorplanImageGOlocalPos = -1f * (cam.transform.position + cam.transform.forward * distToFp);
        }

        /// <summary>
        /// Panning of the image is suspended while a ScrollRectV2 scrolls, so a scroll gesture does
        /// not also move the floorplan.
        /// </summary>
        private void setupEventListeners()
        {
            EventBus.AddEventListener(base.gameObject, "ScrollRectV2 scroll start", () =>
            {
                if (floorplanImgSpriteGO != null)
                {
                    floorplanImgSpriteGO.GetComponent<DragableObjectOldEventSystem>().setEnabled(false);
                }
            });

            EventBus.AddEventListener(base.gameObject, "ScrollRectV2 scroll end", () =>
            {
                if (floorplanImgSpriteGO != null)
                {
                    floorplanImgSpriteGO.GetComponent<DragableObjectOldEventSystem>().setEnabled(true);
                }
            });
        }

        /// <summary>
        /// Treats the image as lying in the world x/z plane: sprite x maps to world x and sprite y
        /// to world z, with no y extent. Example: at position (0,0,2) with scale 0.05 and fpSize 20
        /// by 10, x runs from -0.5 to 0.5 and z from 1.75 to 2.25.
        /// </summary>
        private void calculateFloorplanBoundaries()
        {
            if (floorplanImgSpriteGO != null)
            {
                lowerBounds = floorplanImgSpriteGO.transform.position - new Vector3(
                                  floorplanImgSpriteGO.transform.localScale.x * fpSize.x / 2, 0,
                                  floorplanImgSpriteGO.transform.localScale.y * fpSize.y / 2);
                upperBounds = floorplanImgSpriteGO.transform.position + new Vector3(
                                  floorplanImgSpriteGO.transform.localScale.x * fpSize.x / 2, 0,
                                  floorplanImgSpriteGO.transform.localScale.y * fpSize.y / 2);
            }
        }

        /// <summary>
        /// Runs after dragging each frame: bounds are recomputed because the image itself can be
        /// panned, then each waypoint's x and z are clamped into them while its y is kept.
        /// </summary>
        private void LateUpdate()
        {
            if (floorplanImgSpriteGO != null) {
                // clamp waypoint within floorplan image boundaries
                calculateFloorplanBoundaries();
                var waypoints = transform.GetComponentsInChildren<DragableObjectOldEventSystem>().Where(x => x.gameObject.name.Equals(waypointGoName)).ToArray();
                foreach (var waypoint in waypoints)
                {
                    var waypointPosition = waypoint.gameObject.transform.position;
                    if (waypointPosition.x < lowerBounds.x || waypointPosition.x > upperBounds.x)
                    {
                        waypointPosition.x = Mathf.Clamp(waypointPosition.x, lowerBounds.x, upperBounds.x);
                    }
                    if (waypointPosition.z < lowerBounds.z || waypointPosition.z > upperBounds.z)
                    {
                        waypointPosition.z = Mathf.Clamp(waypointPosition.z, lowerBounds.z, upperBounds.z);
                    }
                    waypoint.gameObject.transform.position = waypointPosition;
                }
            }
        }
    }
}
