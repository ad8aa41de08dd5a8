// Tells when the camera has stopped turning (slower than maxDegreesPerSecond for minStillTimeInSec) and when it turns again.
using UnityEngine;
using UnityEngine.Events;

namespace ObteTia {
    public class CameraMovementDetector : MonoBehaviour {
        public float maxDegreesPerSecond = 5f;
        public float minStillTimeInSec = 0.2f;
        public UnityEvent OnNoMovementStart = new UnityEvent();
        public UnityEvent OnNoMovementEnd = new UnityEvent();
        /// <summary>
        /// The rotation seen on the previous frame, used to measure the turn per frame.
        /// </summary>
        private Quaternion lastRotation;
        /// <summary>
        /// When the last fast turn ended (or when the component was enabled).
        /// </summary>
        private float stillSince;
        /// <summary>
        /// Lets each event fire only when the state changes, not on every frame.
        /// </summary>
        private bool still;

        void Start() {
            // Sent with this detector as the argument, so only listeners taking one fitting
            // argument are called.
            EventBus.Broadcast("camera movement detector started", this);
        }

        void OnEnable() {
            // Reset on enable so the time spent disabled does not count; a full minStillTimeInSec
            // must pass before OnNoMovementStart fires again.
            lastRotation = transform.rotation;
            stillSince = Time.time;
            still = false;
            EventBus.Broadcast("camera movement detector enabled");
        }

        void OnDisable() {
            EventBus.Broadcast("camera movement detector disabled");
        }

        void Update() {
            float angle = Quaternion.Angle(lastRotation, transform.rotation);
            lastRotation = transform.rotation;
            // Speed in degrees per second: 0.2° in a 0.02 s frame is 10°/s, above the default 5,
            // so it counts as movement. A zero-length frame counts as still.
            if (Time.deltaTime > 0 && angle / Time.deltaTime > maxDegreesPerSecond) {
                stillSince = Time.time;
                if (still) {
                    still = false;
                    OnNoMovementEnd.Invoke();
                }
            } else if (!still && Time.time - stillSince >= minStillTimeInSec) {
                still = true;
                OnNoMovementStart.Invoke();
            }
        }
    }
}
