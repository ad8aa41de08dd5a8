/*
 * Turns sensor data into a head rotation each frame and hands it to a UnityAction. OnEnable
 * disables the component when no gyroscope exists, or when an external main camera is in use
 * outside the editor. Otherwise it starts the compass, location and gyroscope, builds the
 * complementary filter and pose predictor, and subscribes a RotationFuser or a direct transform
 * setter if no handler was assigned. Update takes either the OS attitude or, with
 * useCompassFreeFusion, its own fusion of gyro rate and acceleration predicted ahead, optionally
 * pulled toward compass north. Both paths end in processQuaternion, which converts handedness and
 * applies axis flips before invoking the handler.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

namespace ObteTia {

    public class GyroControllerV3 : MonoBehaviour {

        /// <summary>
        /// Passed as the queue size, so the north median covers at most this many recent frames.
        /// </summary>
        private const int NORTH_AVERAGE_SAMPLE_COUNT = 200;
        public UnityAction<Quaternion> OnRotation;

        //fields for the new compass algorithm, reduce/increase buffer size to set filter strength
        private float targetMedianNorthDiff;
        private Compass compass;
        private Gyroscope gyro;

        //gyroConfig
        public bool useUnbiasedGyro = true;
        /// <summary>
        /// When false, Update uses the OS attitude, and useUnbiasedGyro, useCompassMedianFuser and
        /// the prediction have no effect.
        /// </summary>
        public bool useCompassFreeFusion;
        public bool useCompassMedianFuser = true;

        //fields for custom fusion algorithm
        private ComplementaryFilter compFilter;
        private PosePredictor posePredictor;
        /// <summary>
        /// A -90° turn about X that moves filter output into Unity world space; it is applied on
        /// both Update paths.
        /// </summary>
        private Quaternion filterToWorldQ = Quaternion.Euler(-(90), 0, 0);

        //fixConfig
        public float northCorrectionSpeed = 0.2f;
        public bool flipXAxis;
        public bool flipYAxis;
        public bool flipZAxis;

        private FixedSizedQueue<float> diffsToNorth = new FixedSizedQueue<float>(NORTH_AVERAGE_SAMPLE_COUNT);
        /// <summary>
        /// -1 marks "not yet set", so the first fixNorthDirection call jumps straight to the median
        /// instead of easing from -1.
        /// </summary>
        private float currentNorthDiff = -1;

        [Range(0, 1)]
        public float kFilter = 0.98f;
        public float predictionTimeInSec = 0.040f;

        public static GyroControllerV3 instance(bool createIfNull = true) {
            if (!createIfNull) {
                return GarroTra.UserHead.gameObject.GetComponent<GyroControllerV3>();
            }
            return GarroTra.UserHead.gameObject.aEx_GetOrAddComponent<GyroControllerV3>();
        }

        void OnEnable() {
            // In the editor the component stays on and only logs, so external-camera setups can
            // still be run there.
            if (VRHelper.IsExternalMainCam) {
                if (!SystemHelper.isRunningInUnityEditor()) {
                    Debug.LogWarning("externalVrInputEnabled, no need to use GyroControllerV3, will disable it", gameObject);
                    enabled = false;
                    return;
                } else {
                    Debug.LogError("In production would now disable " + this, gameObject);
                }
            }
            if (!SystemHelper.isRunningInUnityEditor() && !SystemInfo.supportsGyroscope) {
                Debug.LogError("The device does not support a gyroscope");
                enabled = false;
                return;
            }
            if (SystemHelper.isRunningInUnityEditor() && !SystemInfo.supportsGyroscope) {
                Debug.LogWarning("simulated gyro not yet ready, if using the 'Unity Remote' restart the scene");
            }
            compass = Input.compass;
            // Location is started alongside the compass because fixNorthDirection reads
            // trueHeading.
            Input.location.Start();
            gyro = Input.gyro;
            gyro.enabled = true;

            compFilter = new ComplementaryFilter(kFilter);
            posePredictor = new PosePredictor(predictionTimeInSec);
            // Subscribing only when no handler exists keeps repeated enables from stacking
            // listeners and leaves an assigned handler untouched.
            if (OnRotation == null) {
                RotationFuser fuser = GetComponent<RotationFuser>();
                if (fuser != null) {
                    OnRotation += fuser.OnGyroRotationUpdate;
                } else {
                    OnRotation += rot => transform.rotation = rot;
                    Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the tranform");
                }
            }
        }

        void Update() {
            if (OnRotation == null) {
                return;
            }
            if (useCompassFreeFusion) {
                Vector3 gyroRotRate = useUnbiasedGyro ? gyro.rotationRateUnbiased : gyro.rotationRate;
                Vector3 accMeasurement = Input.acceleration;
                // One timestamp feeds both filter inputs and the predictor, so they share a single
                // clock.
                float currTime = Time.realtimeSinceStartup;

                compFilter.addGyroMeasurement(gyroRotRate, currTime);
                compFilter.addAccelMeasurement(accMeasurement, currTime);

                // Prediction happens in filter space, and the -90° X turn is applied afterwards.
                Quaternion attitude = filterToWorldQ * posePredictor.getPrediction(compFilter.getOrientation(), gyroRotRate, currTime);
                if (useCompassMedianFuser) {
                    attitude = fixNorthDirection(attitude);
                }
                processQuaternion(attitude);
            } else {
                processQuaternion(filterToWorldQ * gyro.attitude);
            }
        }

        private Quaternion fixNorthDirection(Quaternion rotQuat) {
            if (!compass.enabled) {
                compass.enabled = true;
            }

            float compassNorth = -compass.trueHeading + 360;
            Vector3 camEuler = rotQuat.eulerAngles;
            if (Screen.orientation.Equals(ScreenOrientation.Portrait) || Screen.orientation.Equals(ScreenOrientation.PortraitUpsideDown)) {
                if (camEuler.x < 180) {
                    compassNorth += 180;
                }
            }
            if (compassNorth > 360) {
                compassNorth -= 360;
            }
            // Example: north 270 and camera yaw 300 give -30, which becomes 330.
            float compDiff = compassNorth - camEuler.y;
            if (compDiff < 0) {
                compDiff += 360;
            }
            compDiff %= 360;
            diffsToNorth.Enqueue(compDiff);
            // A median rather than a mean keeps single outlying compass samples from moving the
            // target.
            targetMedianNorthDiff = diffsToNorth.ToArray().getMedian();

            if (currentNorthDiff == -1) {
                currentNorthDiff = targetMedianNorthDiff;
            }

            // LerpAngle takes the short way across 0/360. At 60 fps and speed 0.2, each frame
            // moves only about 0.33% of the remaining gap.
            currentNorthDiff = Mathf.LerpAngle(currentNorthDiff, targetMedianNorthDiff, Time.deltaTime * northCorrectionSpeed);
            // The yaw offset is pre-multiplied, so it turns the view about world Y.
            rotQuat = Quaternion.Euler(0, currentNorthDiff, 0) * rotQuat;
            return rotQuat;
        }

        private void processQuaternion(Quaternion rotQuat) {
            rotQuat = fixRotation(rotQuat, flipXAxis, flipYAxis, flipZAxis);
            OnRotation.Invoke(rotQuat);
        }

        /// <summary>
        /// Same conversion as in the other controllers. When a flip is set, the
        /// handedness-converted rotation is passed through Euler angles and the selected components
        /// are negated.
        /// </summary>
        private static Quaternion fixRotation(Quaternion rotQuat, bool flipXAxis, bool flipYAxis, bool flipZAxis) {
            if (flipXAxis || flipYAxis || flipZAxis) {
                Vector3 euler = new Quaternion(rotQuat.x, rotQuat.y, -rotQuat.z, -rotQuat.w).eulerAngles;
                return Quaternion.Euler(
                    flipXAxis ? -euler.x : euler.x,
                    flipYAxis ? -euler.y : euler.y,
                    flipZAxis ? -euler.z : euler.z);
            } else {
                rotQuat.z = -rotQuat.z; // switch handedness
                rotQuat.w = -rotQuat.w;
                return rotQuat;
            }
        }
    }
}
