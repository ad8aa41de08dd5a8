/*
 * Fires clickCallback with the world point where a short tap hits this object's own collider.
 * OnPointerDown stores the press time, and OnPointerClick passes the screen position to onClick.
 * onClick accepts the tap only if it was short enough and the pointer is not over a UI element. It
 * then casts a ray from the main camera against the collider, up to 500 units. Start must have
 * fetched the collider before any click.
 */
using System;
using UnityEngine;

#pragma warning disable 618, 649
[Obsolete("Use OnClickCommand (with PointerEventData.pointerCurrentRaycast.worldPosition in callback) instead", true)]
public class DetectClick : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerClickHandler {

  public event UnityEngine.Events.UnityAction<Vector3 /*worldPnt*/> clickCallback;

  Collider coll;
  float mouseDown;
  public float maxClickDuration = 0.2f;

  void Start() {
    coll = GetComponent<Collider>();
  }

  public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData) {
    onDown();
  }

  public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
    var p = eventData.position; // TRICKY: eventData.worldPosition returns (0,0,0)
    onClick(new Vector3(p.x, p.y, 0));
  }

  void onDown() {
    mouseDown = Time.realtimeSinceStartup;
  }

  void onClick(Vector3 clickPos) {
    Debug.LogWarning("onClick with clickPos=" + clickPos);
    // Example: a press at 3.00 s and a click at 3.15 s gives 0.15 ≤ 0.2, so it counts as a click.
    // A 0.3 s hold is treated as a drag and ignored.
    var isAClickAndNotADrag = Time.realtimeSinceStartup - mouseDown <= maxClickDuration;
    var isNotOverUiElementShowingMainApp = !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(); // TRICKY: On Android pointerCurrentRaycast is often null
    if (isAClickAndNotADrag && isNotOverUiElementShowingMainApp) {
      Ray ray = Camera.main.ScreenPointToRay(clickPos);
      RaycastHit res;
      if (coll.Raycast(ray, out res, 500) && clickCallback != null) {
        clickCallback(res.point);
      }
    }
  }
}
