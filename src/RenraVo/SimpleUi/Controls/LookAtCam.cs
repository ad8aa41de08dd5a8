using UnityEngine;

namespace RenraVo.SimpleUi.Controls {
    // Turns this object (a 2D image or an icon in the 3D scene) to face the main camera every frame.
    public class LookAtCam : MonoBehaviour {
        void LateUpdate() {
            var cam = Camera.main;
            if (cam == null) return;
            var away = transform.position - cam.transform.position;
            if (away.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(away, cam.transform.up);
        }
    }
}
