// Turns the user's head by the gyro's rotation combined with the rotation the user gave by touch (yaw around the world's up axis, pitch around the head's own x axis).
using UnityEngine;

namespace ObteTia {
    public class RotationFuser : MonoBehaviour {
        public Quaternion gyroRotation = Quaternion.identity;
        public float maxTouchPitch = 89f;
        private float touchPitch;
        private float touchYaw;
        // Only a new gyro or touch value turns the head, so a pose that other code sets stays until then.
        private bool changed;

        public static RotationFuser instance(bool createIfNull = true) {
            var go = GarroTra.UserHead.gameObject;
            return createIfNull ? go.aEx_GetOrAddComponent<RotationFuser>() : go.GetComponent<RotationFuser>();
        }

        public void OnGyroRotationUpdate(Quaternion rotation) {
            gyroRotation = rotation;
            changed = true;
        }

        // Adds to the touch rotation, in degrees.
        public void OnTouchRotationUpdate(float pitchDelta, float yawDelta) {
            touchPitch = Mathf.Clamp(touchPitch + pitchDelta, -maxTouchPitch, maxTouchPitch);
            touchYaw = (touchYaw + yawDelta) % 360f;
            changed = true;
        }

        public void resetTouchRotation() {
            touchPitch = 0;
            touchYaw = 0;
        }

        void LateUpdate() {
            if (!changed) return;
            changed = false;
            transform.localRotation = Quaternion.Euler(0, touchYaw, 0) * gyroRotation * Quaternion.Euler(touchPitch, 0, 0);
        }
    }
}
