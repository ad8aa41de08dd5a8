/*
 * Implements gaze clicking. A world-space crosshair made of a dot and a fillable ring sits in
 * front of the camera. When a CameraMovementDetector reports that movement has stopped, the
 * clickable object at the screen centre is looked up, and a coroutine fills the ring over
 * noMovementFinishTime seconds before simulating a click there; when movement resumes, the loop
 * stops. Detector listeners are attached when a detector is present at enable time or announces
 * itself on the EventBus, and all bus listeners are dropped on disable. A left mouse release or a
 * "GearVrClick" bus event clicks the centre at once. useAutoCursorClicker decides from the VR
 * state whether the component is created and enabled.
 */
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.Commands;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.VR;

namespace ObteTia {

    public class HandsfreeClick : MonoBehaviour {

        private const float sizeFactor = 25f;

        [Tooltip("How long there has to be no movement to trigger the click (in seconds)")]
        public float noMovementFinishTime = 1.5f;
        [Tooltip("How often the progress bar status is updated (5 means every 5 percent)")]
        [Range(0.1f, 100)]
        public float noMovementStatusUpdateInterval = 5f;
        [Tooltip("maximal time between last update and new start event to count as the same new movement event")]
        public float maxTimeDelta = 0.5f;

        private float uiSize = 0.08f;
        private float ringSize = 0.06f;
        private float dotSize = 0.036f;

        [Tooltip("Distance between the crosshair and the camera")]
        public float distanceToCamera = 0.5f;

        public string imageForDot = "RenraVo/SimpleUi/Icons/blueRing";
        public string imageForRing = "RenraVo/SimpleUi/Icons/orangeRing";

        private InputHelper inpHelper;
        private Image progressBar;
        private CameraMovementDetector movementDetector;
        /// <summary>
        /// Time the current dwell began; curPercentage is measured from here.
        /// </summary>
        private float noMovementStart;
        private bool noMovementActive;
        /// <summary>
        /// Also checked in noMoveStart to decide whether a new start continues the previous dwell.
        /// </summary>
        private float noMovementLastUpdate;
        private float curPercentage;

        private GameObject toClick;
        private GameObject crosshairUi;

        /// <summary>
        /// With createIfNull true, a CameraMovementDetector is also ensured on the camera, so
        /// OnEnable can find it there. With false, nothing is added and the result is null if the
        /// component is absent.
        /// </summary>
        public static HandsfreeClick instance(bool createIfNull) {
            var go = GarroTra.UserHead.mainCamera;
            if (!createIfNull) {
                return go.GetComponent<HandsfreeClick>();
            }
            var handsFreeClick = go.aEx_GetOrAddComponent<HandsfreeClick>();
            go.aEx_GetOrAddComponent<CameraMovementDetector>();
            return handsFreeClick;
        }

        internal void validateIfRunningCorrectly() {
        }

        /// <summary>
        /// Enables or disables the auto clicker
        /// </summary>
        /// <param name="enableAutoClicking">wanted state</param>
        public static bool useAutoCursorClicker(bool enableAutoClicking) {
            // VR forces the clicker on. External controllers then force it off unless the device
            // is GearVR, which only logs and keeps the value. Example: an HMD with controllers
            // that is not GearVR ends up false.
            if (VRHelper.IsExternalMainCam || VRHelper.IsHmd()) {
                //always enable with external controllers
                enableAutoClicking = true;
            }
            if (VRHelper.hasExternalControllersEnabled()) {
                //despite being a type of VR device a GearVR is different because the user could still use it with a non interactive device
                if (VRHelper.isGearVr()) {
                    Debug.LogError("GearVR returns hasExternalControllersEnabled = true!");
                } else {
                    enableAutoClicking = false;
                }
            }
            // When the result is false, instance adds nothing and only looks up an existing
            // component.
            return instance(enableAutoClicking).setEnabled(enableAutoClicking);
        }

        void Awake() {
            // Created in Awake so that the crosshair exists before the OnEnable that activates it.
            createCrosshairUi();
            //add event system because pointerEventData will send all the events and require an EventSystem
            if (GetComponent<PhysicsRaycaster>() == null) {
                gameObject.AddComponent<PhysicsRaycaster>();
            }
        }

        void OnEnable() {
            // A detector can already be present (instance adds one) or arrive later through the
            // "started" event; both cases go through the same setter.
            setCameraMovementDetectorRef(GetComponent<CameraMovementDetector>());
            EventBus.AddEventListener<CameraMovementDetector>(this, "camera movement detector started", setCameraMovementDetectorRef);
            EventBus.AddEventListener(this, "camera movement detector enabled", cameraMovementDetectorEnabled);
            EventBus.AddEventListener(this, "camera movement detector disabled", cameraMovementDetectorDisabled);
            crosshairUi.aEx_SetActive(true);
            EventBus.AddEventListener(this, "GearVrClick", triggerClick);
        }

        void OnDisable() {
            // Listeners are removed whenever a detector is known, whether or not it is enabled.
            if (movementDetector != null) {
                movementDetector.OnNoMovementStart.RemoveListener(onNoMoveStartCallback);
                movementDetector.OnNoMovementEnd.RemoveListener(nomoveEnd);
            }
            // Removes every bus listener owned by this component, including the four added in
            // OnEnable.
            EventBus.RemoveAllEventListeners(this);
            crosshairUi.SetActive(false);
        }

        void Start() {
            // noMoveStart returns false until this has run.
            inpHelper = new InputHelper();
        }

        /// <param name="reference">the movement detector instance that is attached to the same gameObject as this script</param>
        private void setCameraMovementDetectorRef(CameraMovementDetector reference) {
            // A null reference is ignored, so an earlier detector stays in use.
            if (reference == null) {
                return;
            }

            movementDetector = reference;
            movementDetector.OnNoMovementStart.AddListener(onNoMoveStartCallback);
            movementDetector.OnNoMovementEnd.AddListener(nomoveEnd);
        }

        private void cameraMovementDetectorEnabled() {
            Debug.Log("CameraMovementDetector was enabled again");
        }

        private void cameraMovementDetectorDisabled() {
            Debug.LogWarning("CameraMovementDetector was disabled!");
        }

        /// <summary>
        /// Create a Canvas with a Dot and a Ring image attached as crosshair to the Main Camera
        /// </summary>
        void createCrosshairUi() {
            if (crosshairUi != null) {
                return;
            }
            // The crosshair root is shown and hidden in OnEnable and OnDisable.
            crosshairUi = gameObject.aEx_addChild(new GameObject("CrosshairUi"), setActive: false);
            crosshairUi.layer = LayerMask.NameToLayer("UI");

            //Canvas setup
            var canvas = crosshairUi.aEx_GetOrAddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.sortingOrder = 10;
            var canvasRect = crosshairUi.aEx_GetOrAddComponent<RectTransform>();
            canvasRect.SetWidth(uiSize);
            canvasRect.SetHeight(uiSize);
            // Being a child of the camera at distanceToCamera on local z, the crosshair follows
            // the view; the distance is read only here.
            canvasRect.localPosition = new Vector3(0, 0, distanceToCamera);
            var group = crosshairUi.aEx_GetOrAddComponent<CanvasGroup>();
            group.interactable = false;
            // With raycasts not blocked, the crosshair's own images are not hit by pointer
            // raycasts at the centre.
            group.blocksRaycasts = false;

            //Crosshair image "Dot"
            var crosshairDot = crosshairUi.aEx_addChild(new GameObject("Dot"), setActive: false);
            crosshairDot.layer = LayerMask.NameToLayer("UI");
            var crosshairRectTransform = crosshairDot.aEx_GetOrAddComponent<RectTransform>();
            crosshairRectTransform.sizeDelta = new Vector2(dotSize, dotSize);
            var crosshairImage = crosshairDot.aEx_GetOrAddComponent<Image>();
            crosshairImage.sprite = IO.loadAsset<Sprite>(imageForDot);

            //Progress Bar "Ring"
            var progress = crosshairUi.aEx_addChild(new GameObject("Ring"), setActive: false);
            progress.layer = LayerMask.NameToLayer("UI");
            var progressRecT = progress.aEx_GetOrAddComponent<RectTransform>();
            progressRecT.sizeDelta = new Vector2(ringSize, ringSize);
            progressBar = progress.aEx_GetOrAddComponent<Image>();
            Sprite ring = IO.loadAsset<Sprite>(imageForRing);
            progressBar.sprite = ring;
            // Filled mode makes fillAmount, a value from 0 to 1, draw a partial ring, so the
            // percentage is written to it directly.
            progressBar.type = Image.Type.Filled;
            progressBar.fillAmount = 0;
        }

        /// <summary>
        /// A void wrapper so that the bool-returning noMoveStart can serve as the detector's
        /// listener.
        /// </summary>
        private void onNoMoveStartCallback() {
            noMoveStart();
        }

        /// <summary>
        /// Checks if a clickable is in the center and starts a timer to display progress and then simulate the click after another interval
        /// </summary>
        public bool noMoveStart() {
            if (inpHelper == null) {
                return false;
            }
            Vector2 toClickCoords = getScreenCenter();
            GameObject foundClickTarget = inpHelper.getClickableObjectAt(toClickCoords);
            // There is nothing to click when no object is found, or when its OnClickCommand
            // disallows stereo mode; the ring is cleared in both cases.
            if ((foundClickTarget == null || (foundClickTarget.GetComponent<OnClickCommand>() != null && !foundClickTarget.GetComponent<OnClickCommand>().triggerInStereoMode))) {
                //remove progressbar in case something is there and the clickable is missing
                setProgressbar(0);
                return false;
            }
            // Example: same button and a last update 0.2 s ago with maxTimeDelta 0.5 means the old
            // start time is kept and progress continues.
            if (!foundClickTarget.Equals(toClick) || Time.time - noMovementLastUpdate > maxTimeDelta) {
                toClick = foundClickTarget;
                //new start, was e.g. not hovering over foundClickTarget before
                noMovementStart = Time.time;
                //remove progressbar in case something is there and new start time is available for percentage calculation
                setProgressbar(0);
            }
            noMovementActive = true;
            // Each call starts a new timer coroutine.
            StartCoroutine(runClickTimer());
            return true;
        }

        private static Vector2 getScreenCenter() {
            if (VRSettings.enabled) {
                // In VR this is the eye-texture centre. Otherwise the x value is scaled by the
                // camera viewport width; for example, a 1920-wide screen with rect width 0.5 gives
                // x 480.
                return new Vector2(VRSettings.eyeTextureWidth / 2, VRSettings.eyeTextureHeight / 2);
            } else {
                return new Vector2(Screen.width / 2f * Camera.main.rect.width, Screen.height / 2f);
            }
        }

        public void nomoveEnd() {
            StopCoroutine(runClickTimer());
            // The timer loop checks this flag every frame and ends once it is cleared.
            noMovementActive = false;
        }

        /// <returns>wait time</returns>
        private IEnumerator runClickTimer() {
            while (noMovementActive) {
                // Example: a dwell started 0.75 s ago with a finish time of 1.5 s gives 0.5.
                curPercentage = (Time.time - noMovementStart) / noMovementFinishTime;
                if (curPercentage >= 1) {
                    // triggerClick clears noMovementActive, so the loop exits on its next check.
                    triggerClick();
                } else if ((Time.time - noMovementLastUpdate) / noMovementFinishTime >= (noMovementStatusUpdateInterval / 100f)) {
                    //update progressbar aswell on every percentage that is dividable by 5
                    setProgressbar(curPercentage);
                    noMovementLastUpdate = Time.time;
                }
                yield return null;
            }
        }

        public void Update() {
            // A mouse release clicks the centre at once, regardless of dwell.
            if (Input.GetMouseButtonUp(0)) {
                triggerClick();
            }
        }

        private void triggerClick() {
            inpHelper.simulateClick(getScreenCenter());
            //remove progressbar
            setProgressbar(0);
            noMovementActive = false;
            // Resets the start so that a following dwell is measured from this click.
            noMovementStart = Time.time;
        }

        private void setProgressbar(float percentage) {
            progressBar.fillAmount = percentage;
        }
    }
}
