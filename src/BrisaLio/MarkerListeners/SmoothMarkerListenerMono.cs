// Moves its object towards each marker pose it gets, smoothly over smoothTimeInSec (the first pose at once).
using UnityEngine;

namespace BrisaLio.MarkerListeners {
    public class SmoothMarkerListenerMono : MonoBehaviour, MarkerListener {
        public float smoothTimeInSec = 0.2f;
        private Vector3 targetPos;
        private Quaternion targetRot;
        /// <summary>
        /// One number for all three axes of localScale.
        /// </summary>
        private float targetScale;
        /// <summary>
        /// False until the first onMarkerFound, so Update leaves the object alone before any pose
        /// arrives.
        /// </summary>
        private bool hasPose;

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale) {
            targetPos = markerWorldPos;
            targetRot = markerWorldRot;
            targetScale = markerWorldScale;
            // The first pose is applied in full (t = 1); later poses only move the target, and
            // Update eases towards it.
            if (!hasPose) {
                hasPose = true;
                moveTowardsTarget(1);
            }
        }

        void Update() {
            // t = deltaTime / smoothTimeInSec, clamped to 1: with 0.2 s and a 0.02 s frame, t =
            // 0.1, so each frame covers a tenth of the remaining gap. A smooth time of 0 or less
            // snaps at once.
            if (hasPose) moveTowardsTarget(smoothTimeInSec > 0 ? Mathf.Clamp01(Time.deltaTime / smoothTimeInSec) : 1);
        }

        private void moveTowardsTarget(float t) {
            transform.position = Vector3.Lerp(transform.position, targetPos, t);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, t);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * targetScale, t);
        }
    }
}
