using ObteTia.TouchGestures;
using RenraVo.SimpleUi.Util;
using UnityEngine;


namespace ObteTia {
  /// <summary>
  /// Allows zooming through mouse scrolling or two finger pinch gesture
  /// </summary>
  class ZoomableV2 : MonoBehaviour {
    private const string SCROLL_WHEEL = "Mouse ScrollWheel"; //this is a button configured in unity, located under Edit->Project Settings->Input

    private Camera cam;

    public float minFov = 15.0f;
    public float maxFov = 110.0f;
    public float sensitivityZoomMouse = 8f;
    public float sensitivityZoomTouch = 0.08f;

    public static ZoomableV2 instance(bool createIfNull = true) {
      if (!createIfNull) return GarroTra.UserHead.mainCamera.GetComponent<ZoomableV2>();
      else return GarroTra.UserHead.mainCamera.aEx_GetOrAddComponent<ZoomableV2>();
    }

    private void OnEnable() {
      if (VRHelper.isGearVr()) {
        Debug.LogWarning("Zoomable: On GearVR zoom behaviour is not allowed, will disable myself");
        enabled = false;
        return;
      }
      // Cam is resolved in OnEnable so Update can run in the first frame.
      cam = getCam();
    }

    private Camera getCam() {
      var c = GetComponent<Camera>();
      if (c == null) {
        Debug.LogWarning("No camera was found! Will try to use the main camera.");
        c = Camera.main;
      }
      return c;
    }

    void Update() {
      // Two fingers take priority: the mouse wheel is ignored while a pinch is in progress.
      if (Input.touchCount == 2) {
        // zoomable on touch display
        var deltaMagDiff = TouchHelper.getCurrentPinchDelta() * sensitivityZoomTouch;
        // Pinching closer gives a positive delta, which widens the FOV. At 0.08 sensitivity a 50
        // px pinch adds 4 degrees.
        cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + deltaMagDiff, minFov, maxFov);
      } else {
        // zoomable with mouse scroll
        var zoomChanged = -1 * Input.GetAxis(SCROLL_WHEEL) * sensitivityZoomMouse;
        if (zoomChanged != 0) {
          // Do this in Update() because Input callbacks are processed and CommandBus instructions are sent in "Update()" methods (which may interfere with late update)
          cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + zoomChanged, minFov, maxFov);
        }
      }
    }

    public void resetZoom() {
      GarroTra.UserHead.resetVirtualCamFovs();
    }
    /// <summary>
    /// Uses the mouse step, so one button press matches one full wheel notch: at 8, FOV 60 becomes
    /// 52.
    /// </summary>
    public void zoomIn() {
      cam.fieldOfView = Mathf.Clamp(cam.fieldOfView - sensitivityZoomMouse, minFov, maxFov);
    }
    public void zoomOut() {
      cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + sensitivityZoomMouse, minFov, maxFov);
    }
  }
}
