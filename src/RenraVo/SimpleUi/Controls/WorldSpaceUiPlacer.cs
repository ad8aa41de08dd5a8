using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    // Shows the screens generated under this object in world space, next to targetToFollow (or in
    // front of the camera when there is none), turned towards the camera.
    public class WorldSpaceUiPlacer : MonoBehaviour {
        public GameObject targetToFollow;
        public float worldSize = 1f;
        public float distanceToCamera = 2f;

        void LateUpdate() {
            var cam = Camera.main;
            var screen = GetComponent<SimpleUiScreen>();
            foreach (Transform child in transform) {
                var canvas = child.GetComponent<Canvas>();
                if (screen != null && canvas != null && canvas.renderMode != RenderMode.WorldSpace) {
                    // Keeps the pixel size the screen had on the screen.
                    screen.uiFactory.placeScreenInWorldSpace(child.gameObject, worldSize, true, ((RectTransform) child).rect.size);
                }
            }
            if (targetToFollow != null) {
                transform.position = targetToFollow.transform.position;
            } else if (cam != null) {
                transform.position = cam.transform.position + cam.transform.forward * distanceToCamera;
            }
            if (cam != null && transform.position != cam.transform.position) {
                transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);
            }
        }
    }
}
