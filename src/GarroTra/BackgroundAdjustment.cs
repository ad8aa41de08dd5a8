/*
 * Moves the background plane in its local space, using keys or touch gestures, and keeps zoom
 * within margins of the main camera's clip planes. OnEnable asks the event bus for the gesture
 * components. Once they report that they have started, this class attaches its zoom and wipe
 * handlers to them. OnDisable detaches those handlers and drops every bus listener. Start has to
 * run before the first key press or gesture, because it looks up the plane and sets the zoom
 * limits.
 */
using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;
using ObteTia;

namespace GarroTra {

	/// <summary>
	/// Marked obsolete with the error flag, so any code that names this type fails to compile.
	/// </summary>
	[Obsolete("Use CameraAdjustment script instead", true)]
	public class BackgroundAdjustment : MonoBehaviour {

		public float zoomSensitivity = 50;
		public float moveSensitivity = 0.5f;

		public KeyCode zoomInKey = KeyCode.Q;
		public KeyCode zoomOutKey = KeyCode.E;
		public KeyCode moveUpKey = KeyCode.W;
		public KeyCode moveDownKey = KeyCode.S;
		public KeyCode moveLeftKey = KeyCode.A;
		public KeyCode moveRightKey = KeyCode.D;

		GameObject bgPlane;
		/// <summary>
		/// Touch scale factors applied on top of the key sensitivities, so gesture deltas in screen
		/// units become small moves.
		/// </summary>
		float zoomTouchSensitivity = 0.02f;
		float moveTouchSensitivity = 0.05f;

		/// <summary>
		/// Lowest z the plane may take, set in Start to the main camera's near plane plus 10.
		/// </summary>
		float maxZoomIn;

		/// <summary>
		/// Highest z the plane may take, set in Start to the far plane minus 10. With planes of 0.3
		/// and 1000, the limits are 10.3 and 990.
		/// </summary>
		float maxZoomOut;

		SingleFingerTouchGestures touchgestures;
		TwoFingerPinchSpreadGesture pinchSpreadGesture;

		public static BackgroundAdjustment instance(bool createIfNull) {
			if (!createIfNull) {
				return UserHead.mainCamera.GetComponent<BackgroundAdjustment>();
			}
			return UserHead.mainCamera.aEx_GetOrAddComponent<BackgroundAdjustment>();
		}

		void OnEnable () {
			// The callbacks fire when the gesture components publish these event names; they hand
			// over a reference and wire the handlers.
			EventBus.AddEventListener<TwoFingerPinchSpreadGesture>(this, "two finger pinch spread gesture started", setTwoFingerPinchSpreadRef);
			EventBus.AddEventListener<SingleFingerTouchGestures>(this, "single finger touch gestures started", setSingleFingerTouchGestureRef);
		}

		void OnDisable() {
			if (pinchSpreadGesture != null) {
				// Detaches only from gesture components that were handed over, since before that
				// the references stay null.
				pinchSpreadGesture.OnPinchSpread.RemoveListener(zoom);
			}
			if (touchgestures != null) {
				touchgestures.OnWipeFromBottom.RemoveListener(moveUp);
				touchgestures.OnWipeFromTop.RemoveListener(moveDown);
				touchgestures.OnWipeFromRight.RemoveListener(moveLeft);
				touchgestures.OnWipeFromLeft.RemoveListener(moveRight);
			}
			// Removes the two bus listeners added in OnEnable, so a later enable registers them
			// fresh.
			EventBus.RemoveAllEventListeners(this);
		}

		void setTwoFingerPinchSpreadRef(TwoFingerPinchSpreadGesture scriptRef) {
			this.pinchSpreadGesture = scriptRef;
			pinchSpreadGesture.OnPinchSpread.AddListener(zoom);
		}

		void setSingleFingerTouchGestureRef(SingleFingerTouchGestures scriptRef) {
			this.touchgestures = scriptRef;
			touchgestures.OnWipeFromBottom.AddListener(moveUp);
			touchgestures.OnWipeFromTop.AddListener(moveDown);
			touchgestures.OnWipeFromRight.AddListener(moveLeft);
			touchgestures.OnWipeFromLeft.AddListener(moveRight);
		}

		// Use this for initialization
		void Start () {
			bgPlane = ARBackground.instance(true).gameObject;
			maxZoomIn = Camera.main.nearClipPlane + 10;
			maxZoomOut = Camera.main.farClipPlane - 10;
		}


		// Update is called once per frame
		void Update () {
			if (Input.GetKeyDown(zoomInKey)) {
				// The step is applied only if the z after the step stays above the near limit. For
				// example, z 100 minus 50 gives 50 and moves, while z 55 would give 5 and is
				// ignored.
				if (bgPlane.transform.localPosition.z - zoomSensitivity > maxZoomIn) {
					moveBackgroundCamera(new Vector3(0, 0, -zoomSensitivity));
				}
			} else if (Input.GetKeyDown(zoomOutKey)) {
				// Same rule against the far limit, so one key press never crosses it.
				if (bgPlane.transform.localPosition.z + zoomSensitivity < maxZoomOut) {
					moveBackgroundCamera(new Vector3(0, 0, zoomSensitivity));
				}
			} else if (Input.GetKeyDown(moveUpKey)) {
				moveBackgroundCamera(new Vector3(0, moveSensitivity, 0));
			} else if (Input.GetKeyDown(moveDownKey)) {
				moveBackgroundCamera(new Vector3(0, -moveSensitivity, 0));
			} else if (Input.GetKeyDown(moveLeftKey)) {
				moveBackgroundCamera(new Vector3(-moveSensitivity, 0, 0));
			} else if (Input.GetKeyDown(moveRightKey)) {
				moveBackgroundCamera(new Vector3(moveSensitivity, 0, 0));
			}
		}

		void zoom(float delta) {
			// With the defaults, 50 times 0.02 equals 1, so a pinch delta of 3 moves z by 3. The
			// move happens only when the result lies strictly between both limits.
			float newZ = delta * zoomSensitivity * zoomTouchSensitivity;
			if (bgPlane.transform.localPosition.z + newZ > maxZoomIn) {
				if ( bgPlane.transform.localPosition.z + newZ < maxZoomOut) {
					moveBackgroundCamera(new Vector3(0, 0, delta * zoomSensitivity * zoomTouchSensitivity));
				}
			}
		}

		void moveUp(Vector2 from, Vector2 to) {
			// The wipe length is scaled by 0.5 times 0.05, so a 200-unit wipe moves the plane up
			// by 5.
			moveBackgroundCamera(new Vector3(0, Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0));
		}

		void moveDown(Vector2 from, Vector2 to) {
			moveBackgroundCamera(new Vector3(0, -Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0));
		}

		void moveLeft(Vector2 from, Vector2 to) {
			moveBackgroundCamera(new Vector3(-Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0, 0));
		}

		void moveRight(Vector2 from, Vector2 to) {
			moveBackgroundCamera(new Vector3(Vector2.Distance(from, to) * moveSensitivity * moveTouchSensitivity, 0, 0));
		}

		/// <summary>
		/// Adds the delta to the plane's current local position, component by component.
		/// </summary>
		void moveBackgroundCamera(Vector3 positionDelta) {
			Vector3 createdVec = new Vector3(bgPlane.transform.localPosition.x + positionDelta.x,
			                                 bgPlane.transform.localPosition.y + positionDelta.y,
			                                 bgPlane.transform.localPosition.z + positionDelta.z);
			bgPlane.transform.localPosition = createdVec;
		}
	}
}
