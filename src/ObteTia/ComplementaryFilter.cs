// Orientation from gyro rates (integrated) corrected towards the gravity the accelerometer measures; the filter space has z up.
using UnityEngine;

namespace ObteTia {
    public class ComplementaryFilter {
        private static readonly Vector3 down = new Vector3(0, 0, -1);
        // Share of the gyro path kept per accelerometer sample (0..1).
        private readonly float kFilter;
        private Quaternion orientation = Quaternion.identity;
        private float lastGyroTimeS = -1;

        public ComplementaryFilter(float kFilter) {
            this.kFilter = kFilter;
        }

        // Rotation rate in radians per second around the device's axes.
        public void addGyroMeasurement(Vector3 rate, float timeS) {
            if (lastGyroTimeS >= 0 && timeS > lastGyroTimeS && rate != Vector3.zero) {
                float angle = rate.magnitude * (timeS - lastGyroTimeS) * Mathf.Rad2Deg;
                orientation = (orientation * Quaternion.AngleAxis(angle, rate.normalized)).normalized;
            }
            lastGyroTimeS = timeS;
        }

        // Acceleration in the device's axes; at rest it points down.
        public void addAccelMeasurement(Vector3 accel, float timeS) {
            if (accel == Vector3.zero) return;
            Vector3 predicted = Quaternion.Inverse(orientation) * down;
            Quaternion correction = Quaternion.FromToRotation(accel.normalized, predicted);
            orientation = (orientation * Quaternion.Slerp(Quaternion.identity, correction, 1 - kFilter)).normalized;
        }

        public Quaternion getOrientation() {
            return orientation;
        }
    }
}
