/*
 * Drives a native visual-odometry and marker tracker from a Unity MonoBehaviour. OnEnable resets
 * the native wrapper and subscribes onFrameAvailable to webcam frames, and each frame's bytes go
 * to NativeTracker.trackFrame, which fills a 7-float pose array and a 42-slot event array. The
 * pose moves the user-head transform, and handleTrackerEvents turns the events into keyframe
 * visuals, point clouds, reconstructed meshes, scanner-listener callbacks and marker placement.
 * Marker placement computes the static scaleFactor that maps odometry units to Unity units, and
 * every later pose, cloud and mesh position uses it with Y negated through yFlip. Tracking waits
 * until the AR background texture exists, which is also when camera intrinsics are pushed to
 * native code.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using UnityEngine.Experimental.XR;
using BrisaLio.MarkerListeners;
using BrisaLio.Util;
using UnityEngine.UI;
using UcModelLoader;
using GarroTra;
using RenraVo.SimpleUi.Util;
using ObteTia;  
namespace BrisaLio{
	public class OdometryTracker: MonoBehaviour{

        /// <summary>
        /// When true, each point colour of a rendered keyframe cloud is replaced by its
        /// complementary colour before display.
        /// </summary>
        public bool showPointcloudWithInvertedColor = true;

        /// <summary>
        /// Read in OnEnable to build the FrameSettings and to switch the webcam source between gray
        /// and colour output, so changing it later has no effect until the component is re-enabled.
        /// </summary>
        public bool useGrayImg = false;
        /// <summary>
        /// Timing markers are added around every stage of onFrameAvailable; Start enables it only
        /// when both showPerformance and showDebugUi are set.
        /// </summary>
        private PerformanceEvaluator performanceEvaluator = new PerformanceEvaluator();
        /// <summary>
        /// Multiplied into every Y coordinate and Y scale coming from native space, so odometry Y
        /// is negated in Unity: a native y of 0.3 becomes -3 with the default scaleFactor of 10.
        /// </summary>
        private const float yFlip = -1F;
        public const string MARKER_TYPE_2D = "markerType2d";
        public const string MARKER_TYPE_3D = "markerType3d";
        private const string GENERATED_MESHES_CONTAINER = "GeneratedMeshes";
        private const string KEYFRAME_CONTAINER = "KeyframeContainer";
        private const string CONTAINER_FOR_CLOUDCENTERS = "ContainerForCloudCenters";
        /// <summary>
        /// When set, handleTrackerEvents logs the positive entries of the event array, but only on
        /// frames whose first slot is positive.
        /// </summary>
        public bool showEventLog = false;                       
		public bool showPerformance = false;
		public bool showDebugUi = false;	
		public bool showLastKeyframePos = false;                    //show the last added keyframe position in the scene
	    public bool showKFPointcloud = false;
        public bool doSlam = true;

        public bool pauseOnMarkerFound = false;


        private byte[] markerData;

        private const bool useAffineTransformation = false;

        /// <summary>
        /// Receives (world position, world rotation, world scale) of the marker from
        /// placeOnMarkerFallbackRay; set2dMarker and setCloudMarker replace it and refuse a null
        /// one, because placement calls it without a null check.
        /// </summary>
        public System.Action<Vector3, Quaternion, float> markerListener;

        /// <summary>
        /// Odometry-to-metric scale used in marker placement; it starts at 1 and is overwritten by
        /// getFixedMarkerTrackerPose whenever a triangulation frame arrives, and the fallback
        /// branch reuses whatever value was stored last.
        /// </summary>
        private float odometrySpaceScale = 1f;
        /// <summary>
        /// Filled by trackFrame: indices 0 to 2 hold the camera position and 3 to 6 the rotation
        /// quaternion as x, y, z, w, which is how updateCameraPose reads it.
        /// </summary>
        float[] outOdometryPose = new float[7];
        /// <summary>
        /// Fixed 42-slot event buffer written by trackFrame each frame; every slot is cast to
        /// BitTrackerEvents and scanned, and isMarkerFound and isTriangulated search it for raw
        /// values.
        /// </summary>
        int[] outListOfEvents = new int[42];

        /// <summary>
        /// Passed unchanged to native_setOdometryIntrinsic as the tracking scale; unlike the
        /// mapping factor it does not divide the intrinsics.
        /// </summary>
        private int odometryTrackingScaleFactor = 2;
        /// <summary>
        /// Divides fx, fy, cx and cy before they go to the odometry tracker; the marker tracker
        /// keeps the full-resolution values.
        /// </summary>
        public float odometryMappingScaleFactor = 2;

        public bool useTriangulationLogic = true;
        public bool useFallbackLogic = true;
        /// <summary>
        /// Null acts as the "not yet initialised" gate in onFrameAvailable; OnEnable clears it so
        /// re-enabling waits for the background again and re-sends intrinsics.
        /// </summary>
        private Texture bgTexture;
        /// <summary>
        /// Incremented per rendered keyframe cloud only to name it, e.g. the third one becomes
        /// "keyframe 3".
        /// </summary>
        private int keyframeIndex = 0;
        /// <summary>
        /// Last keyframe cloud shown; clearShownPointcloudIfExists hides it before a new one is
        /// added or when tracking is lost.
        /// </summary>
        private GameObject pointCloud;
        private CameraRay camRay;
        private ModelLoader loader = new ModelLoader();
        private Transform targetTransform;
        private NativeTracker.MyDelegate debugCallbackHandle;

        /// <summary>
        /// The world position of the center of the marker in Unity-Space
        /// </summary>
        private Vector3 markerCenterWorldPos = Vector3.zero;
        /// <summary>
        /// The world rotation of the marker in Unity-Space
        /// </summary>
        private Quaternion markerWorldRot = Quaternion.identity;
        
        /// <summary>
        /// Zero means no marker pose has been computed yet; set2dMarker replays the stored pose to
        /// a new listener only when this is non-zero.
        /// </summary>
        private float markerWorldScale = 0;

        public bool useGyroSensorValues = false;

        /// <summary>
        /// Gyro rotation already multiplied by unityToOdometrySpaceConversionQuat; without gyro use
        /// it keeps its default value, and that is what trackFrame receives.
        /// </summary>
        private Quaternion currentSensorRotation;

        private int markerNum;

        public bool showOpencvImagesInSeparateWindow = false;

        public bool verticalFlipped = false;

        /// <summary>
        /// Created in OnEnable; set2dMarker reads its gray flag, channel count, encoding and flip,
        /// so markers must be added after the component was enabled.
        /// </summary>
        public FrameSettings settings;
        /// <summary>
        /// Gets or sets the unity space to odometry space conversion quat.
        /// </summary>
        /// <value>The unity space to odometry space conversion quat.</value>
        public Quaternion unityToOdometrySpaceConversionQuat {
            get;
            set;
        }


        /// <summary>
        /// Gets the instance of this OdometryTracker if existing or creates a new one
        /// </summary>
        /// <param name="createIfNull">If set to <c>true</c> create if null.</param>
        /// <returns>The instance in case the instance is (now) available, <c>null</c> else</returns>
        public static OdometryTracker instance(bool createIfNull = true) {
            // The tracker lives on the UserHead object, so lookup and creation both target that
            // GameObject rather than any other instance in the scene.
            if(createIfNull) {
                return UserHead.gameObject.aEx_GetOrAddComponent<OdometryTracker>();
            }else {
                return UserHead.gameObject.GetComponent<OdometryTracker>();
            }
        }

        /// <summary>
        ///
        ///  store the path to store 3d marker to
        /// </summary>
        /// <param name="folderToSave3dMarkerTo">Folder to save the 3d marker to.</param>
        /// <param name="showPreviewMeshesForKeyframes">Show preview meshes for keyframes.</param>
        public void setPathToStore3dMarkerTo(FileX folderToSave3dMarkerTo, bool showPreviewMeshesForKeyframes = true) {
            // A null or non-directory argument is ignored silently and the scanner is not reset.
            if(folderToSave3dMarkerTo != null && folderToSave3dMarkerTo.isDirectory()) {
                var path = folderToSave3dMarkerTo.path;
                // Native code receives the folder with a trailing slash, e.g. "scans" becomes
                // "scans/", while a path already ending in "/" is passed as is.
                if(!path.EndsWith("/")) {
                    path += "/";
                }
                Debug.Log("reset and init scanner");
                NativeTracker.native_initAndResetScanner(showPreviewMeshesForKeyframes,path);
            }
        }

        /// <summary>
        /// Registers delegates to camera and sensor events
        /// </summary>
        private void OnEnable() {
            // Order matters: the native wrapper is reset first, then settings, debug mode, marker
            // pose type and the debug callback are configured on the fresh wrapper, and only then
            // is the frame listener attached so no frame is tracked before setup.
            Debug.Log("OdometryTracker - OnEnable");
            //native-plugin
            NativeTracker.native_resetNativeWrapper();


            settings = FrameSettings.newInstance(useGrayImg);

            // Clearing it forces onFrameAvailable to fetch the background again and push
            // intrinsics to the freshly reset native wrapper.
            bgTexture = null;
            setNativeDebugMode();
            // The marker pose type is passed to native code as the raw value 2.
            NativeTracker.native_setMarkerPoseType(2);
            // The delegate is held in a field; the function pointer handed to native code
            // stays valid only while this delegate has not been collected.
            debugCallbackHandle = NativeTracker.CallBackFunction;
            IntPtr cc = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(debugCallbackHandle);
            NativeTracker.SetDebugFunction(cc);


            // The gyro is only subscribed when useGyroSensorValues is set at enable time; the
            // lambda stores each rotation converted into odometry space for the next trackFrame
            // call.
            if (useGyroSensorValues) {
                GyroControllerV3 gyroController = GyroControllerV3.instance(true);
                gyroController.OnRotation += (Quaternion newRotation) => {
                    currentSensorRotation = newRotation;
                    currentSensorRotation *= unityToOdometrySpaceConversionQuat;
                };
            }

            // The webcam source is looked up without creating it, and onFrameAvailable becomes its
            // frame listener; gray or colour output is chosen to match useGrayImg, which also
            // decides the channel count sent to native code.
            WebCamSource webSrc = WebCamSource.instance(false);
            webSrc.setFrameListener(onFrameAvailable);
            if(useGrayImg) {
                webSrc.useGray();
            }else {
                webSrc.useColor();
            }
        }

        /// <summary>
        /// Native debug output is enabled only when showDebugUi is set and the system is in debug
        /// mode; in every other case it is explicitly switched off.
        /// </summary>
        private void setNativeDebugMode() {
            if(showDebugUi && SystemHelper.isDebugModeEnabled()) {
                NativeTracker.native_setDebug(true);
            }else {
                NativeTracker.native_setDebug(false);
            }
        }

        /// <summary>
        /// Destroys the "GyroHelper" child and detaches the frame listener; the null check covers a
        /// webcam source that no longer exists.
        /// </summary>
        public void OnDisable() {
            Debug.Log("OdometryTracker: OnDisable()");
            gameObject.aEx_GetChild("GyroHelper").aEx_destroy();
            WebCamSource webSrc = WebCamSource.instance(false);
            if(webSrc != null) { 
                webSrc.removeFrameListener();
            }
        }


		/// <summary>
		/// camRay is created here, so drawRays must not run before Start; the evaluator's first
		/// Start here pairs with the Stop/Print/Start cycle at the end of each tracked frame.
		/// </summary>
		private void Start () {
			if (showPerformance && showDebugUi) {
				performanceEvaluator.Enable ();
			} else {
				performanceEvaluator.Disable ();
			}

            camRay = new CameraRay();
            performanceEvaluator.Start();



        }

        /// <summary>
        /// wipe all native and unity instances and settings
        /// </summary>
        public void reset() {
            // Unity-side containers are cleared before the native reset, then intrinsics and the
            // debug flag are sent again so the reset wrapper receives them afresh, mirroring the
            // setup order in OnEnable.
            removeGOContainers();
            NativeTracker.native_resetNativeWrapper();
            setCameraIntrinsics();
            setNativeDebugMode();
        }

        /// <summary>
        /// wipe all shown marker content in unity-space
        /// </summary>
        /// <returns>void</returns>
        public void removeGOContainers() {
            // Each container is fetched through a get-or-add singleton, so calling this before
            // anything was generated creates empty containers instead of failing.
            GameObject container = Singleton.aEx_GetOrAddGOSingleton(GENERATED_MESHES_CONTAINER);
            container.aEx_destroyAllChildren();
            GameObject keyframeContainer = GetKeyframeContainer();
            keyframeContainer.aEx_destroyAllChildren();
            clearShownPointcloudIfExists();
            GameObject cloudCenterContainer = getContainerForCloudCenters();
            cloudCenterContainer.aEx_destroyAllChildren();
        }

        /// <summary>
        /// Called when the next frame of the webCam is ready
        /// </summary>
        /// <returns><c>true</c>, if the frame was tracked, <c>false</c> otherwise.</returns>
        /// <param name="frameSource">Frame source.</param>
        /// <param name="webcamSettings">Webcam settings.</param>
        private bool onFrameAvailable(IWebCamSource frameSource, WebCamSettings webcamSettings) {
            // Returns false for frames delivered while disabled, logging an error since the
            // listener should have been removed in OnDisable.
            if(!enabled) {
                Debug.LogError("OdometryTracker was not enabled but still got frame updates");
                return false;
            }

            // Two-stage start: while the AR background has no texture every frame is skipped; the
            // frame that finds it stores it and sets intrinsics but is still skipped, so the first
            // tracked frame is the one after.
            if(bgTexture == null) {
                if(null == ARBackground.instance(true).getBackgroundTexture()) {
                    Debug.Log("Waiting for the frame to be correct...");
                    return false;
                }
                initBgTexture();
                return false;
            }

            performanceEvaluator.AddEvent("onNewFrameAvailable - begin");

            performanceEvaluator.AddEvent("getByteArray - begin");
            var imgBytes = frameSource.getByteArray();
            performanceEvaluator.AddEvent("getByteArray - end");

            performanceEvaluator.AddEvent("trackFrame - begin");

            // The stored gyro rotation is flattened into x, y, z, w order for the native call.
            var currentSensorRotationArray = new float[] {
            currentSensorRotation.x,
            currentSensorRotation.y,
            currentSensorRotation.z,
            currentSensorRotation.w,
        };

            // A colour frame is sent as 3 channels and a gray one as 1, matching the byte layout
            // from getByteArray.
            var channelCount = webcamSettings.colorImg ? 3 : 1;
            // Fills outOdometryPose and outListOfEvents in place; the OpenCV preview window is
            // requested only when both the flag is set and the source supports native rendering.
            var isTracking = NativeTracker.trackFrame(imgBytes,
        webcamSettings.frameHeight,
        webcamSettings.frameWidth,
        outOdometryPose,
        outListOfEvents,
        channelCount,
        currentSensorRotationArray,
        false,
        webcamSettings.flipImage,
        showOpencvImagesInSeparateWindow && webcamSettings.nativeRenderingSupported
                );
            performanceEvaluator.AddEvent("trackFrame - end");


            // The pose is applied only when tracking succeeded, but events are handled on every
            // frame, since tracking loss itself arrives as an event.
            if (isTracking) {
                performanceEvaluator.AddEvent("updateCameraPose - begin");
                updateCameraPose(transform, outOdometryPose);
                performanceEvaluator.AddEvent("updateCameraPose - end");
            }



            performanceEvaluator.AddEvent("handleTrackerEvents - begin");
            handleTrackerEvents();
            performanceEvaluator.AddEvent("handleTrackerEvents - end");

            performanceEvaluator.AddEvent("onNewFrameAvailable - end");

            // Stop and Print close this frame's timing and Start opens the next, so each printed
            // block covers one frame.
            performanceEvaluator.Stop();
            performanceEvaluator.Print();
            performanceEvaluator.Start();

            return true;
        }

        /// <summary>
        /// Handles the events from the new tracking frame
        /// </summary>
        private void handleTrackerEvents() {
            // Every one of the 42 slots is cast and matched; slots whose value matches no listed
            // case fall through the switch without effect.
            for(int i = 0; i < outListOfEvents.Length; i++) {
                BitTrackerEvents e = (BitTrackerEvents)outListOfEvents[i];
                switch(e) {
                    case BitTrackerEvents.NEWKEYFRAME:
                    newKeyframeWasAddedThisFrame();
                    break;
                    // Tracking loss hides the current keyframe cloud, removes all cloud-centre
                    // spheres and reports failure with 100 to the scanner listener.
                    case BitTrackerEvents.ODOMETRY_TRACKING_LOST:
                    clearShownPointcloudIfExists();
                    getContainerForCloudCenters().aEx_destroyAllChildren();
                    if(scannerListener != null) {
                        scannerListener(false, e, 100);
                    }
                    break;

                    // Saving in progress reports success with -1 as its number, the only case here
                    // that sends a negative value.
                    case BitTrackerEvents.SAVING_CLOUD_ON_PROGRESS:
                    if(scannerListener != null) {
                        scannerListener(true, e, -1);
                    }
                    break;

                    case BitTrackerEvents.SAVING_CLOUD_FAILED:
                    if(scannerListener != null) {
                        scannerListener(false, e, 100);
                    }
                    break;

                    case BitTrackerEvents.CLOUD_SAVED:
                    Debug.Log("CLOUD_SAVED");
                    if(scannerListener != null) {
                        scannerListener(true, e, 100);
                    }
                    break;
                    // Reconstruction failure is reported with true as its flag, like CLOUD_SAVED.
                    case BitTrackerEvents.RECONSTUCTION_FAILED:
                    if(scannerListener != null) {
                        scannerListener(true, e, 100);
                    }
                    break;
                    // MESH_READY pulls the finished mesh from native code and replaces any mesh
                    // already in the generated-meshes container.
                    case BitTrackerEvents.MESH_READY:
                    Debug.Log("MESH_READY");
                    receiveAndRenderReconstructedGeometry();
                    break;
                }
            }

            // Triangulation takes precedence: it refreshes odometrySpaceScale from the fixed
            // marker pose before placing; otherwise a plain marker hit reuses the last stored
            // scale, and placement itself returns early for a non-positive or NaN scale.
            if(useTriangulationLogic && isTriangulated()) {
                Quaternion fixedMarkerRot, markerRotInOdoemtrySpace;
                Vector3 fixedMarkerTranslationInOdometrySpace, markerInCamPosFixedInOdoemtrySpace;
                NativeTracker.getFixedMarkerTrackerPose(out fixedMarkerRot, out fixedMarkerTranslationInOdometrySpace, out markerRotInOdoemtrySpace, out markerInCamPosFixedInOdoemtrySpace, out odometrySpaceScale);
                placeOnMarkerFallbackRay(odometrySpaceScale);
            } else if(isMarkerFound() && useFallbackLogic) {
                placeOnMarkerFallbackRay(odometrySpaceScale);
            }
            if(outListOfEvents[0] > 0 && showEventLog) {
                //print list of events in debug messages
                debugOutputCurrentEventList(outListOfEvents);
            }
        }



		/**
         * Sets a regular Chilitags marker that is used for tracking.
         * The asspect of with and height should equal that of the marker.
         * With this method the OdometryTracker always supports one marker of each type (2D and 3D).
         * Using this method more than once will replace the current 2d marker with the newly added one.
         */
		[Obsolete("Pass your own markerListener, e.g. DefaultMarkerListener.onMarkerFound")]
		public bool set2dMarker(FileX markerPath, float markerAspWidthFactor, float markerAspHeightFactor) {
			// Delegates with the scene's "Marker" object as listener and no added-callback; if no
			// such object exists the listener is null and the call returns false.
			return set2dMarker(markerPath, markerAspWidthFactor, markerAspHeightFactor, getDebugMarker(), null);
		}

		/**
         * Gets the debug marker gameobject (if there is one in the scene).
         * 
         * Please avoid using this method on production code, define your own gameobject
         * instead for better customization.
         */
		private static System.Action<Vector3, Quaternion, float> getDebugMarker() {
			// Looks up a GameObject named "Marker" and returns the onMarkerFound method of its
			// RawMarkerListenerMono, adding that component if needed; null when no such object
			// exists.
			var methodHolder = GameObject.Find("Marker");
            if(methodHolder == null) {
                return null;
            }
			return methodHolder
                .aEx_GetOrAddComponent<RawMarkerListenerMono>()
                .onMarkerFound;
		}

        /// <summary>
        /// Tells native code the component is being destroyed; OnDisable runs before this in Unity,
        /// so the frame listener is already removed.
        /// </summary>
        public void OnDestroy() {
            NativeTracker.native_onDestroy();
        }

        /// <summary>
        /// Single listener receiving (flag, event, number); the number is a keyframe count, a cloud
        /// point count, 100 or -1 depending on the event, and each set call replaces the previous
        /// listener.
        /// </summary>
        System.Action<bool, BitTrackerEvents, int> scannerListener;
        public void setScannerListener(System.Action<bool, BitTrackerEvents, int> scannerReadyCallback) {
            this.scannerListener = scannerReadyCallback;
        }

        /// <summary>
        /// Returns false only for a null listener; true means the marker was already active or a
        /// request was started, and the real marker id, or -1 on error, arrives through
        /// markerAddedCallback.
        /// </summary>
        public bool set2dMarker(FileX markerFile, float markerAspWidthFactor, float markerAspHeightFactor, System.Action<Vector3, Quaternion, float> markerListener, System.Action<int> markerAddedCallback) {
            byte[] markerData;
            if(markerListener == null) {
                return false;
            }
            this.markerListener = markerListener;
            // Re-adding the active marker file skips native registration: the callback gets the
            // stored id, and a pose already computed (non-zero scale) is sent at once to the new
            // listener.
            if(markerFile.Equals(currentMarkerFile)) {
                Debug.Log("Marker " + markerFile + " already active in scene");
                if(markerAddedCallback != null) {
                    markerAddedCallback(currentMarkerId);
                }
                if(markerWorldScale != 0) {
                    Debug.Log("Reusing already known marker pose:");
                    Debug.Log("  > markerCenterWorldPos=" + markerCenterWorldPos);
                    Debug.Log("  > markerWorldRot=" + markerWorldRot);
                    Debug.Log("  > markerWorldScale=" + markerWorldScale);
                    markerListener(markerCenterWorldPos, markerWorldRot, markerWorldScale);
                }
                return true;
            }
            var tex = IO.loadAsset<Texture2D>(markerFile);
            // Unequal factors resize the texture, e.g. a 512x512 image with width factor 1 and
            // height factor 0.5 becomes 512x256; equal factors leave it untouched whatever their
            // value.
            if(markerAspHeightFactor != markerAspWidthFactor) {
                Debug.Log("markerAspHeightFactor != markerAspWidthFactor:");
                Debug.Log("  > markerAspHeightFactor=" + markerAspHeightFactor);
                Debug.Log("  > markerAspWidthFactor=" + markerAspWidthFactor);
                float factor2width = markerAspWidthFactor * tex.width;
                float factor2height = markerAspHeightFactor * tex.height;
                tex = IO.rescaleTexture2D(tex, (int)factor2width, (int)factor2height);
            }

            int marker_width = tex.width;
            int marker_height = tex.height;
            // The byte layout must match the tracker's frame format chosen in OnEnable, so gray
            // trackers get grayscale marker bytes and colour trackers RGB.
            if(settings.useGrayImg) {
                markerData = TextureToByteArray.getByteArrayGrayscale(tex, null);
            } else {
                markerData = TextureToByteArray.getByteArrayRGB(tex);
            }

            var future = new Future<int>();
            future.setTask(() => {
                // A negative id leaves currentMarkerFile null, so a failed registration is not
                // treated as active and a later call with the same file tries again.
                currentMarkerId = NativeTracker.add2dMarker(markerData, marker_height, marker_width, settings.channelCount, settings.encoded, settings.flip);
                currentMarkerFile = null;
                if(currentMarkerId >= 0) {
                    currentMarkerFile = markerFile;
                }
                return currentMarkerId;
            }
            );
            // Success forwards the id returned by the task, which may still be negative if native
            // registration rejected the marker.
            future.OnSuccess(markerId => {
                if(markerAddedCallback != null) {
                    markerAddedCallback(markerId);
                }
            }
            );
            future.OnError(f => {
                Debug.Log("Error while adding a new marker:" + future.error);
                if(markerAddedCallback != null) {
                    markerAddedCallback(-1);
                }
            }
            );
            // The task only runs here, after both handlers are attached.
            future.startTask();
            return true;
        }

        private int currentMarkerId;
        private FileX currentMarkerFile;

        /// <summary>
        /// Loads a model file, wraps it in a singleton named after the file plus "Wrapper" and puts
        /// that wrapper as the sole child of the generated-meshes container, scaled and Y-flipped
        /// like native geometry.
        /// </summary>
        internal void loadMarker3dModel(ModelLoader modelLoader, FileX modelToInsert, Action<bool> onLoadingDone) {
            modelLoader.load(modelToInsert, (loadedModel) => {
                GameObject modelParent = Singleton.aEx_GetOrAddGOSingleton(modelToInsert.name + "Wrapper");
                GameObject generatedMeshes = Singleton.aEx_GetOrAddGOSingleton(GENERATED_MESHES_CONTAINER);
                // Detaching the wrapper first keeps it out of the container's children when those
                // are cleared on the next lines; it is re-attached afterwards.
                modelParent.transform.SetParent(null);
                modelParent.aEx_destroyAllChildren();
                generatedMeshes.aEx_destroyAllChildren();
                generatedMeshes.aEx_addChild(modelParent);

                // The current static scaleFactor is read when loading finishes, so a later marker
                // placement that changes the factor does not rescale this model.
                loadedModel.transform.localScale = new Vector3(scaleFactor, scaleFactor * yFlip, scaleFactor);
                modelParent.aEx_addChild(loadedModel);
                Debug.Log("Added created mesh in 'GeneratedMeshes' parent");
            }, (percent) => {
                Debug.Log("Loading generated scan model progress=" + percent);
                // Completion is signalled from the progress callback once it reaches 100;
                // onLoadingDone is only ever called with true here.
                if(percent >= 100) {
                    onLoadingDone(true);
                }
            });
        }

        /**
         * Sets a regular Chilitags marker that is used for tracking.
         * The asspect of with and height should equal that of the marker.
         *
         * With this method the OdometryTracker always supports one marker of each type (2D and 3D).
         * Using this method more than once will replace the current 3d marker with the newly added one.
         */
        [Obsolete("Pass your own markerListener, e.g. DefaultMarkerListener.onMarkerFound")]
        public bool setCloudMarker(FileX markerPath) {
            // Uses the scene's "Marker" object as listener; without one the listener is null and
            // false is returned.
            return setCloudMarker(markerPath, getDebugMarker(), null);
        }

        /**
         * Sets a regular Chilitags marker that is used for tracking.
         * The asspect of with and height should equal that of the marker.
         *
         * With this method the OdometryTracker always supports one marker of each type (2D and 3D).
         * Using this method more than once will replace the current 3d marker with the newly added one.
         */
        public bool setCloudMarker(FileX markeFile, System.Action<Vector3, Quaternion, float> markerListener, System.Action<int> markerAddedCallback) {
            // As with set2dMarker, true only means the request was set up; the id or -1 is
            // delivered through markerAddedCallback, and unlike the 2D path there is no check for
            // an already active file.
            if(markerListener == null) {
                return false;
            }
            this.markerListener = markerListener;
            Debug.Log("marker file path: " + markeFile.path);

            Future<int> cMarkerfuture = new Future<int>();
            cMarkerfuture.Process(
                () => {
                    return NativeTracker.addCloudMarker(markeFile);
                }
            );

            cMarkerfuture.OnSuccess(
                (markerId) => {
                    if(markerAddedCallback != null) {
                        markerAddedCallback(markerId);
                    }
                }
            );

            cMarkerfuture.OnError(
                (f) => {
                    Debug.Log("Error while adding a new marker: " + cMarkerfuture.error);
                    if(markerAddedCallback != null) {
                        markerAddedCallback(-1);
                    }
                }
            );

            return true;
        }


        /// <summary>
        /// Keyframe count from native code, also reported to the scanner listener after each new
        /// keyframe.
        /// </summary>
        public int getKFSize() {
            return NativeTracker.native_getKFSize();
        }

        /// <summary>
        /// True if any slot of this frame's event array holds the raw value 6.
        /// </summary>
        private bool isMarkerFound() {
            for(int i = 0; i < outListOfEvents.Length; i++) {
                if(outListOfEvents[i] == 6) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if any slot of this frame's event array holds the raw value 14.
        /// </summary>
        private bool isTriangulated() {
            for(int i = 0; i < outListOfEvents.Length; i++) {
                if(outListOfEvents[i] == 14) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Called when new keyframe was added this frame
        /// </summary>
        private void newKeyframeWasAddedThisFrame() {
            // The cloud is only rendered when showKFPointcloud is set, so CLOUD_POINTS_ADDED
            // reaches the scanner listener only in that case.
            if(showKFPointcloud) {
                renderPointCloud();
            }
            if(showLastKeyframePos) {
                // Reuses or creates a sphere named "LastKeyframePos" and moves it to the last
                // keyframe position in Unity space; with scaleFactor 10 it is 0.1 units wide.
                float[] keyframePose = new float[7];
                NativeTracker.native_getLasKFPose(keyframePose);
                GameObject lastKeyframeVizGO = GameObject.Find("LastKeyframePos");
                if(lastKeyframeVizGO == null) {
                    lastKeyframeVizGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    lastKeyframeVizGO.name = "LastKeyframePos";
                }
                lastKeyframeVizGO.transform.position = new Vector3(scaleFactor * keyframePose[0], yFlip * scaleFactor * keyframePose[1], scaleFactor * keyframePose[2]);
                lastKeyframeVizGO.transform.localScale = new Vector3(0.01f * scaleFactor, 0.01f * scaleFactor, 0.01f * scaleFactor);
            }
            // The listener receives the total keyframe count, not the number added this frame.
            var kfSize = getKFSize();
            if(scannerListener != null) {
                scannerListener(true, BitTrackerEvents.NEWKEYFRAME, kfSize);
            }
        }

        /// <summary>
        /// Updates the position of the GameObject associated with this script. Works only if a marker was found.
        /// </summary>
        private void placeOnMarkerFallbackRay(float odometrySpaceScale) {
            // Rejects a non-positive or NaN scale up front, since it feeds the division that sets
            // scaleFactor and the marker scale.
            if(odometrySpaceScale <= 0 || float.IsNaN(odometrySpaceScale)) {
                return;
            }
            Vector3 markerTranslation, camTranslation, markerInCamTranslation;
            Quaternion markerRotation;
            NativeTracker.getMarkerInMarkerSpaceAndCamInOdoemtrySpace(
                out markerTranslation, out camTranslation, out markerInCamTranslation, out markerRotation);
            // The direction points from the marker towards the camera in odometry space; its
            // length is then replaced by the marker-to-camera distance, which is the
            // marker-in-camera vector length times odometrySpaceScale.
            Vector3 odometryDirection = camTranslation - markerTranslation;
            float markerlengthInOdometryPose = markerInCamTranslation.magnitude;
            odometryDirection = odometryDirection.normalized;

            //distance between Marker and User Head in native space
            float distanceInOdometry = odometrySpaceScale * markerlengthInOdometryPose;
            //get the real world distance between Marker and User head
            odometryDirection *= distanceInOdometry;

            // Calculate scale which is needed to set camera background to the same plane as the calculated marker position
            float distanceInUnity = ARBackground.instance(false).getBackgroundToUserHeadDistance();
            // Chooses scaleFactor so the marker distance matches the Unity background distance:
            // odometrySpaceScale 2 and a marker-in-camera length of 0.5 give a distance of 1, and
            // a background distance of 10 then gives scaleFactor 10 and markerWorldScale 20.
            scaleFactor = distanceInUnity / distanceInOdometry;


            // scaleFactor is static and changes here, so the camera pose is re-applied with the
            // new factor before the marker position is computed in the same units.
            updateCameraPose(this.transform, outOdometryPose);//update camera after the new scalefactor was applied

            markerCenterWorldPos = (markerTranslation + odometryDirection) * scaleFactor;
            markerWorldRot = markerRotation;
            markerWorldScale = scaleFactor * odometrySpaceScale;

            // markerListener is called unchecked; both marker setters guarantee it is non-null.
            // The stored pose also lets set2dMarker replay it later.
            markerListener(markerCenterWorldPos, markerWorldRot, markerWorldScale);
            if(pauseOnMarkerFound) {
                Debug.Break();
            }
        }

        private void initBgTexture() {
            // Stores the background texture, which is what lets onFrameAvailable start tracking,
            // and pushes camera intrinsics at the same time.
            bgTexture = ARBackground.instance(true).getBackgroundTexture();
            setCameraIntrinsics();
        }

        private void setCameraIntrinsics() {
            ARBackground arBg = ARBackground.instance(true);
            var fx = arBg.focalLengthInPixelX;
            var fy = arBg.focalLengthInPixelY;
            // The principal point is taken as the frame centre, e.g. a 640x480 frame gives cx 320
            // and cy 240.
            var cx = ARBackground.frameWidth / 2f;
            var cy = ARBackground.frameHeight / 2f;
            Debug.Log($"OdometryTracker.setCameraIntrinsics: fx X fy={fx} X {fy}, cx X cy={cx} X {cy}, odometryMappingScaleFactor={odometryMappingScaleFactor}, odometryTrackingScaleFactor={odometryTrackingScaleFactor}");
            // If any value is zero or negative nothing is sent to native code and an error is
            // logged instead.
            if(fx <= 0 || fy <= 0 || cx <= 0 || cy <= 0) {
                Debug.LogError($"Invalid intrinsics: fx X fy={fx} X {fy}, cx X cy={cx} X {cy}, odometryMappingScaleFactor={odometryMappingScaleFactor}, odometryTrackingScaleFactor={odometryTrackingScaleFactor}");
                return;
            }
            NativeTracker.native_setMarkerTrackerIntrinsic(fx, fy, cx, cy);
            // Odometry gets the intrinsics divided by the mapping factor: fx 1000 and cx 320 with
            // the default factor 2 become 500 and 160, while the marker tracker keeps 1000 and
            // 320.
            NativeTracker.native_setOdometryIntrinsic(fx / odometryMappingScaleFactor, fy / odometryMappingScaleFactor, cx / odometryMappingScaleFactor, cy / odometryMappingScaleFactor, odometryTrackingScaleFactor);
        }

        /// <summary>
        /// Debug
        /// </summary>
        /// <param name="outListOfEvents">Out list of events.</param>
        private void debugOutputCurrentEventList(int[] outListOfEvents) {
            // Only positive entries are printed, named through BitTrackerEvents and separated by
            // commas, so zero slots of the 42-entry buffer are skipped.
            string s = "Events: [ ";
            bool first = true;
            foreach(int e in outListOfEvents) {
                if(e > 0) {
                    if(first) {
                        first = false;
                    } else {
                        s += ", ";
                    }
                    BitTrackerEvents evt = (BitTrackerEvents)e;
                    s += evt.ToString() + " ";
                }
            }
            s += "]";
            Debug.Log(s);
        }

        private string arrayToString(float[] array) {
            // Joins all values, each followed by ", ", inside braces, so the last value keeps a
            // trailing separator.
            string result = "{";
            foreach(float f in array) {
                result += f + ", ";
            }
            result += "}";
            return result;
        }

        /// <summary>
        /// Applies the new values to target so it equals the marker position
        /// </summary>
        /// <param name="worldTranslation">World translation.</param>
        /// <param name="worldRotation">World rotation.</param>
        /// <param name="worldScale">World scale.</param>
        private void applyNewValuesToTargetMarker(Vector3 worldTranslation, Quaternion worldRotation, float worldScale) {
            // Logs the values and forwards them unchanged to markerListener, which must be
            // non-null.
            Debug.Log("worldTranslation=" + worldTranslation);
            Debug.Log("worldRotation=" + worldRotation);
            Debug.Log("worldScale=" + worldScale);
            markerListener(worldTranslation, worldRotation, worldScale);
        }

        #region pointcloud

        private bool renderPointCloud() {
            // The raw point count is reported to the scanner listener before the zero check, so an
            // empty cloud is still reported with 0.
            int numPoints = NativeTracker.native_getPointCloudSize();


            if(scannerListener != null) {
                scannerListener(true, BitTrackerEvents.CLOUD_POINTS_ADDED, numPoints);
            }
            if(numPoints == 0) {
                return false;
            }
            // Both buffers are sized three per point: x, y, z for coordinates and r, g, b bytes
            // for colours, e.g. 100 points give 300 entries each.
            numPoints *= 3;//x/y/z value per point -> times three for the array length
            float[] outCloudCoordinates = new float[numPoints];
            byte[] outCloudColors = new byte[numPoints];
            NativeTracker.native_getDepthMapInVectors(outCloudCoordinates, outCloudColors);
            List<Vector3> pointPositions = new List<Vector3>();
            List<Color32> pointColors = new List<Color32>();
            List<Vector3> subsetList = new List<Vector3>();

            for(int i = 0; i < numPoints; i += 3) {
                // Points are scaled by the current static scaleFactor and Y-flipped, the same
                // mapping used for the camera pose, so cloud and camera share Unity space.
                Vector3 step = new Vector3(scaleFactor * (float)outCloudCoordinates[i], yFlip * scaleFactor * outCloudCoordinates[i + 1], scaleFactor * (float)outCloudCoordinates[i + 2]);
                pointPositions.Add(step);
                // Alpha is the byte 1, not 255, on every point colour.
                Color32 colo = new Color32(outCloudColors[i], outCloudColors[i + 1], outCloudColors[i + 2], (byte)1);
                if(showPointcloudWithInvertedColor) {
                    colo = ColorUtil.getComplementaryColor32(colo);
                }
                pointColors.Add(colo);
                // Roughly one point in ten is picked at random for the centre estimate, so the
                // green sphere's position varies slightly between runs of the same cloud.
                if(UnityEngine.Random.value < 0.1f) {//take 1/10 of the points
                    subsetList.Add(step);
                }
            }
            addGeomInCenterFor(subsetList);
            // The previous cloud is only hidden, not destroyed, and stays under the keyframe
            // container until removeGOContainers clears it.
            clearShownPointcloudIfExists();
            keyframeIndex++;

            GameObject keyframeContainer = GetKeyframeContainer();
            // The new cloud comes from a PointCloudManager on this object, added if missing, and
            // is parented under the keyframe container and kept as the current cloud.
            pointCloud = keyframeContainer.aEx_addChild(
                gameObject.aEx_GetOrAddComponent<PointCloudManager>().newPointCloud("keyframe " + keyframeIndex, pointPositions, pointColors)
            );
            return true;
        }

        private static GameObject GetKeyframeContainer() {
            return Singleton.aEx_GetOrAddGOSingleton(KEYFRAME_CONTAINER);
        }

        /// <summary>
        /// Static, so it is shared by all instances; it starts at 10 and is rewritten by marker
        /// placement, after which all newly placed poses, clouds and meshes use the new value.
        /// </summary>
        private static float scaleFactor = 10;

        /// <summary>
        /// Receives and renders reconstructed geometry
        /// </summary>
        private bool receiveAndRenderReconstructedGeometry() {
            float[] msizes = new float[1];
            float[] indSizes = new float[1];
            float[] cSizes = new float[1];
            // Native code reports vertex, index and colour counts as floats in one-element arrays.
            NativeTracker.native_getMeshVerticesSize(msizes, indSizes, cSizes);

            float colorInSizesElement = cSizes[0];
            // Vertex and colour counts are multiplied by 3 to size flat float buffers, e.g. 100
            // vertices need 300 floats; indices are one float each.
            int mSizes_Value = (int)msizes[0] * 3;
            int cSizes_Value = (int)cSizes[0] * 3;
            int indSizes_Value = (int)indSizes[0];
            Debug.Log("mesh size: " + mSizes_Value + " indices size: " + indSizes_Value + " color size: " + cSizes_Value);
            // A zero vertex count returns false and leaves any earlier mesh in place, since the
            // container is only cleared inside SetupMeshGOandRenderer.
            if(mSizes_Value > 0) {
                float[] meshVertices = new float[mSizes_Value];
                float[] meshColorsInVectors = new float[cSizes_Value];
                float[] meshIndices = new float[indSizes_Value];

                NativeTracker.native_getMeshVertices(meshVertices, meshIndices, meshColorsInVectors);

                Mesh mesh;
                GameObject meshGO;
                MeshRenderer renderer;

                SetupMeshGOandRenderer(out mesh, out meshGO, out renderer);
                // The mesh is drawn semi-transparent through the Sprites/Default shader with alpha
                // 0.85, and scaled with flipped Y like the other native geometry.
                float meshTransparency = 0.85f;
                renderer.aEx_setShader("Sprites/Default");
                renderer.material.color = new Color(1, 1, 1, meshTransparency);
                meshGO.transform.localScale = new Vector3(scaleFactor, scaleFactor * yFlip, scaleFactor);

                Vector3[] verticesVector = new Vector3[(int)cSizes[0]];
                Color[] meshColors = new Color[(int)cSizes[0]];
                Vector3[] verticesColorVector = new Vector3[(int)msizes[0]];

                // The colour floats are first grouped into vectors of three, then each vector
                // becomes an RGB Color; the vertex floats are grouped the same way for the
                // positions.
                addVerticesVector(cSizes, meshColorsInVectors, verticesVector);

                addMeshColor(cSizes, verticesVector, meshColors);

                addVerticesVector(msizes, meshVertices, verticesColorVector);

                Debug.Log("meshColors size: " + meshColors.Length + " verticesVector size: " + verticesColorVector.Length);

                mesh.vertices = verticesColorVector;

                // Colours are only assigned when there is exactly one per vertex; otherwise the
                // mesh shows the material colour alone.
                if(cSizes[0] == msizes[0])
                    mesh.colors = meshColors;

                int[] indicesInt = new int[indSizes_Value];
                // Native indices arrive as floats and are rounded to the nearest int, so small
                // float errors like 4.9999 still give 5.
                indicesInt = System.Array.ConvertAll<float, int>(meshIndices, new Converter<float, int>(FloatToInt));

                mesh.SetIndices(indicesInt, MeshTopology.Triangles, 0);
                // A failure while recalculating bounds is logged as a warning and the method still
                // returns true.
                try {
                    mesh.RecalculateBounds();
                } catch(System.Exception e1) {
                    Debug.LogWarning(e1);
                }
                return true;
            }
            return false;
        }

        private static void SetupMeshGOandRenderer(out Mesh mesh, out GameObject meshGO,
                out MeshRenderer renderer) {
            // Clears the generated-meshes container first, so only one native mesh is shown at a
            // time, then creates a "native mesh" child with a filter sharing the new mesh and a
            // renderer.
            mesh = new Mesh();
            GameObject generatedMeshes = Singleton.aEx_GetOrAddGOSingleton(GENERATED_MESHES_CONTAINER);
            generatedMeshes.aEx_destroyAllChildren();

            meshGO = generatedMeshes.aEx_addChild(new GameObject("native mesh"));
            MeshFilter filter = meshGO.AddComponent<MeshFilter>();
            filter.sharedMesh = mesh;
            renderer = meshGO.AddComponent<MeshRenderer>();
        }

        private static void addVerticesVector(float[] mSizes, float[] meshVertices,
                Vector3[] verticesVector) {
            int c = 0;
            // Groups flat floats in threes: entries 0 to 2 become vector 0, 3 to 5 vector 1, and
            // so on, for the count stored in the first element of mSizes.
            for(int i = 0; i < (int)mSizes[0]; i++) {
                verticesVector[i].x = meshVertices[c + 0];
                verticesVector[i].y = meshVertices[c + 1];
                verticesVector[i].z = meshVertices[c + 2];
                c = c + 3;
            }
        }

        private static void addMeshColor(float[] cSizes, Vector3[] verticesColorVector,
                Color[] meshColors) {
            try {
                // Each vector's x, y, z become the red, green and blue of a colour with full
                // alpha; any exception, such as an index outside the arrays, is logged and the
                // remaining colours stay default.
                for(int k = 0; k < cSizes[0]; k++) {
                    meshColors[k] = new Color(verticesColorVector[k].x, verticesColorVector[k].y,
                                              verticesColorVector[k].z);
                }
            } catch(System.Exception e) {
                Debug.Log(e.ToString());
            }
        }

        private int FloatToInt(float input) {
            // Rounds half up by adding 0.5 before flooring: 2.5 gives 3, 2.4 gives 2 and -0.6
            // gives -1.
            return (int)Math.Floor(input + 0.5);
        }

        #endregion

        /// <summary>
        /// Adds a sphere in the center of the given points
        /// </summary>
        /// <returns><c>true</c>, if geom in center for was added, <c>false</c> otherwise.</returns>
        /// <param name="listOfPoints">List of points.</param>
        private static bool addGeomInCenterFor(List<Vector3> listOfPoints) {
            // An empty subset, which can happen by chance with the random one-in-ten pick, logs a
            // warning and adds no sphere.
            if(listOfPoints.Count == 0) {
                Debug.LogWarning("The keyframe did not contain any points!");
                return false;
            }
            Vector3 centerOfKFPointsInWorldSpace = new Vector3();
            foreach(Vector3 pointInUnitySpace in listOfPoints) {
                centerOfKFPointsInWorldSpace += pointInUnitySpace;
            }


            GameObject containerForCloudCenters = getContainerForCloudCenters();
            // A green sphere 0.05 times scaleFactor wide (0.5 by default) is placed at the mean of
            // the points, under the cloud-centre container that tracking loss clears.
            GameObject centerSphere = containerForCloudCenters.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Sphere));
            float size = scaleFactor * 0.05f;
            centerSphere.aEx_setColor(Color.green);
            centerSphere.transform.localScale = new Vector3(size, size, size);
            centerSphere.transform.position = centerOfKFPointsInWorldSpace / listOfPoints.Count;
            return true;
        }

        private static GameObject getContainerForCloudCenters() {
            // Get-or-add singleton, so the container exists after the first call even if it was
            // never filled.
            GameObject containerForCloudCenters = Singleton.aEx_GetOrAddGOSingleton(CONTAINER_FOR_CLOUDCENTERS);
            return containerForCloudCenters;
        }

        private void clearShownPointcloudIfExists() {
            // Deactivates rather than destroys, so hidden clouds still occupy the keyframe
            // container.
            if(pointCloud != null) {
                pointCloud.SetActive(false);
            }
        }

        /// <summary>
        /// Draws the triangulation rays for debugging purposes
        /// </summary>
        private void drawRays() {
            int raySum = NativeTracker.native_getRaySize();
            // Fewer than two rays draw nothing.
            if(raySum < 2) {
                return;
            }

            double[] raysStart = new double[raySum * 3];
            double[] inRaysEnd = new double[raySum * 3];
            Debug.Log("rays sum: " + raySum);

            NativeTracker.native_getRaysTriangulation(raysStart, inRaysEnd);

            List<Vector3> rayStartPositions = new List<Vector3>();
            List<Vector3> rayEndPositions = new List<Vector3>();
            // The loop runs twice, for counters raySum-2 and raySum-1, reading triples that start
            // at array index raySum-2 and then raySum+1; with raySum 4 those are indices 2 and 5.
            int raySumMinus2 = raySum - 2, raysArrayIndex = raySum - 2;


            while(raySumMinus2 < raySum) {
                // Start points are multiplied by scaleFactor, while end points are used as
                // delivered without scaling or Y flip.
                rayStartPositions.Add(
                    new Vector3(scaleFactor * (float)raysStart[raysArrayIndex],
                                scaleFactor * (float)raysStart[raysArrayIndex + 1],
                                scaleFactor * (float)raysStart[raysArrayIndex + 2])
                );
                rayEndPositions.Add(
                    new Vector3((float)inRaysEnd[raysArrayIndex],
                                (float)inRaysEnd[raysArrayIndex + 1],
                                (float)inRaysEnd[raysArrayIndex + 2])
                );
                raySumMinus2++;
                raysArrayIndex += 3;
            }
            camRay.drawRays(rayStartPositions, rayEndPositions);
        }



        /// <summary>
        /// Updates the camera pose by the new value (from native plugin). 
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="m_currentPose"></param>
        private void updateCameraPose(Transform transform, float[] m_currentPose) {
            // The target is resolved lazily to the UserHead transform and cached; a warning is
            // logged once if that is not this object, but the pose is still applied to the head.
            if(targetTransform == null) {
                targetTransform = UserHead.transform;
                if(targetTransform != gameObject.transform) {
                    Debug.LogWarning("The odometry tracker was not placed in the user head, this might cause problems!");
                }
            }
            // Position is scaled and Y-flipped from native units: (0.1, 0.2, 0.3) becomes (1, -2,
            // 3) with scaleFactor 10.
            targetTransform.position = new Vector3(scaleFactor * m_currentPose[0], yFlip * scaleFactor * m_currentPose[1],
                                                   scaleFactor * m_currentPose[2]);

            // The quaternion is built from pose indices 3 to 6 as x, y, z, w and passed through
            // fixOdometryCamRot before it is applied.
            Quaternion rotation = new Quaternion(m_currentPose[3], m_currentPose[4], m_currentPose[5], m_currentPose[6]);
            rotation = rotation.fixOdometryCamRot();
            targetTransform.rotation = rotation;
        }


        public void getMarkerIDCallback(int markerID) {
            Debug.Log("Marker added with ID: " + markerID.ToString());
        }

        internal void setReconstructionParameter(ReconstructionSettings m_settings) {
            // Reconstruction parameters are passed straight through to native code in two calls,
            // the general settings first and then the voxel settings.
            NativeTracker.native_setReconstructionSettings(
                m_settings.nn_points,
                m_settings.samplePerNode,
                m_settings.depth,
                m_settings.scale,
                m_settings.radius);
            // set the SamplePerVoxel, VoxelSetting and MaxNrOfVoxel
            NativeTracker.native_setReconstructionVoxelSettings(
                m_settings.voxelSetting.maxNrOfVoxel,
                m_settings.voxelSetting.samplePerVoxel,
                m_settings.voxelSetting.voxelSize);
        }

        /// <summary>
        /// Sets if the scanner should try to detect points and include them in the odometry
        /// </summary>
        /// <param name="enableSlam"></param>
        public void enableSlam(bool enableSlam) {
            // Only the log message depends on the flag; the value itself is always forwarded to
            // native code.
            if(!enableSlam) {
                Debug.LogWarning("Slam disabled. Visual Odometry supports tracking, but not reconstruction");
            } else {
                Debug.Log("Slam enabled");
            }
            NativeTracker.native_doSlam(enableSlam);
        }

        /// <summary>
        /// Asks native code, so the result reflects the native setting rather than the doSlam
        /// field.
        /// </summary>
        public bool isSlamEnabled() {
            return NativeTracker.native_isSlamEnabled();
        }

        /// <summary>
        /// Requests the save from native code; progress, success and failure arrive later as events
        /// that handleTrackerEvents forwards to the scanner listener.
        /// </summary>
        public void saveCloudMarker() {
            NativeTracker.native_saveCloudMarker();
        }
    }
}
