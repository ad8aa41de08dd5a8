using System;
using UnityEngine;
using RenraVo.SimpleUi.Util;

namespace ObteTia {
  /// <summary>
  /// Allows zooming through mouse scrolling or two finger pinch gesture
  /// </summary>
  [Obsolete("use ZoomableV2 instead", true)]
  class Zoomable : MonoBehaviour {
    private const string SCROLL_WHEEL = "Mouse ScrollWheel"; //this is a button configured in unity, located under Edit->Project Settings->Input

    private Camera cam;
    private TwoFingerPinchSpreadGesture pinchSpreadGesture;

    public float minFov = 15.0f;
    public float maxFov = 110.0f;
    public float sensitivityZoomMouse = 8f;
    public float sensitivityZoomTouch = 0.5f;

    public static Zoomable instance(bool createIfNull) {
      // Makes sure the pinch singleton exists before the camera component subscribes to it in
      // OnEnable.
      TwoFingerPinchSpreadGesture.instance(createIfNull);
      if (!createIfNull) return GarroTra.UserHead.mainCamera.GetComponent<Zoomable>();
      else return GarroTra.UserHead.mainCamera.aEx_GetOrAddComponent<Zoomable>();
    }

    private void OnEnable() {
      if (VRHelper.isGearVr()) {
        Debug.LogWarning("Zoomable: On GearVR zoom behaviour is not allowed, will disable myself");
        enabled = false;
        return;
      }
      // Subscribes every time it is enabled; OnDisable removes the listener, so enabling again
      // does not add a duplicate.
      setTwoFingerPinchSpreadRef(TwoFingerPinchSpreadGesture.instance(true));
    }

    private void OnDisable() {
      // The listener is removed only while the gesture is enabled; a disabled gesture keeps it.
      if (pinchSpreadGesture != null && pinchSpreadGesture.enabled) {
        pinchSpreadGesture.OnPinchSpread.RemoveListener(touchZoom);
      }
      EventBus.RemoveAllEventListeners(this);
    }

    private void Start() {
      cam = GetComponent<Camera>();
      if (cam == null) {
        Debug.LogWarning("No camera was found! Will try to use the main camera.");
        cam = Camera.main;
      }
    }

    /// <summary>
    /// Cam is assigned in Start, which Unity runs before the first Update.
    /// </summary>
    void Update() {
      var fovChange = cam.fieldOfView;
      // Scrolling up gives a positive axis, which lowers the FOV and zooms in.
      fovChange += -1 * Input.GetAxis(SCROLL_WHEEL) * sensitivityZoomMouse;
      cam.fieldOfView = Mathf.Clamp(fovChange, minFov, maxFov);
    }

    private void setTwoFingerPinchSpreadRef(TwoFingerPinchSpreadGesture scriptRef) {
      pinchSpreadGesture = scriptRef;
      pinchSpreadGesture.OnPinchSpread.AddListener(touchZoom);
    }

    private void touchZoom(float deltaMagnitudeDiff) {
      // Change camera fov based on the distance change between touches
      if (cam.orthographic) {
        // Pinching gives a positive delta, which shrinks the view and zooms in.
        cam.orthographicSize += -deltaMagnitudeDiff * sensitivityZoomTouch;
        // Make sure the orthographic size never drops below zero
        cam.orthographicSize = Mathf.Max(cam.orthographicSize, 0.1f);
      } else {
        cam.fieldOfView += -deltaMagnitudeDiff * sensitivityZoomTouch;
        // clamp the players fov value for maximum and minimum values
        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, minFov, maxFov);
      }
    }

    public void resetZoom() {
      GarroTra.UserHead.resetVirtualCamFovs();
    }
  }
}
