// Turns the view by a one-finger or mouse drag: the scene follows the finger.
using UnityEngine;

namespace ObteTia {
    public class RotationByTouchV2 : MonoBehaviour {
        public float sensitivity = 1f;
        private Vector3 lastMousePos;

        public static RotationByTouchV2 instance(bool createIfNull = true) {
            var go = GarroTra.UserHead.gameObject;
            return createIfNull ? go.aEx_GetOrAddComponent<RotationByTouchV2>() : go.GetComponent<RotationByTouchV2>();
        }

        void Update() {
            Vector2 delta;
            if (Input.touchCount == 1) {
                delta = Input.GetTouch(0).deltaPosition;
            } else if (Input.touchCount == 0 && Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0)) {
                delta = Input.mousePosition - lastMousePos;
            } else {
                delta = Vector2.zero;
            }
            lastMousePos = Input.mousePosition;
            if (delta == Vector2.zero) return;
            // Degrees per pixel so that the scene stays under the finger.
            var cam = GetComponent<Camera>();
            float degPerPx = sensitivity * (cam != null ? cam.fieldOfView : 60f) / Mathf.Max(1, Screen.height);
            RotationFuser.instance(true).OnTouchRotationUpdate(delta.y * degPerPx, -delta.x * degPerPx);
        }
    }
}
