/*
 * Produces head rotation from raw sensor samples instead of the OS attitude. Start initialises an
 * Android sensor controller with this object's name, an update rate and the current activity. The
 * public callbacks onAccelCallback and onGyroCallback parse '#'-separated sample strings into a
 * ComplementaryFilter. Each Update takes the filter orientation and predicts it ahead with
 * PosePredictor, using the last gyro vector and its time. It then moves the result into Unity
 * space with a -90° X turn and a screen-orientation roll, converts handedness, applies axis flips,
 * optionally adds a compass yaw offset and invokes OnRotation. Listeners are wired in setup only
 * when a Camera sits on this object.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ObteTia {

    public class PosePredictingGyroController : MonoBehaviour {

        public UnityEventQuaternion OnRotation;

        public bool flipXAxis;
        public bool flipYAxis;
        public bool flipZAxis;

        public bool useCompass;
        /// <summary>
        /// In microseconds; the default of 10000 is 100 Hz. It is passed to the sensor controller
        /// only in Start.
        /// </summary>
        public int updateRateInMicroSec = 10000;
        public float predictionTimeInSec = 0.040f;

        [Range(0, 1)]
        public float kFilter = 0.98f;

        /// <summary>
        /// Identity until set from the screen orientation; portrait needs no extra turn.
        /// </summary>
        private Quaternion worldToScreenQ = new Quaternion(0, 0, 0, 1);
        private Quaternion filterToWorldQ = Quaternion.Euler(-(90), 0, 0);

        private ComplementaryFilter compFilter;
        private PosePredictor posePredictor;
        /// <summary>
        /// Compared against the screen orientation each Update so that setScreenTransform runs only
        /// on a change.
        /// </summary>
        private ScreenOrientation lastOrientation;

        /// <summary>
        /// Zero until the first gyro callback. In that case PosePredictor returns the filter
        /// orientation unchanged, because the magnitude is below its threshold.
        /// </summary>
        private Vector3 gyro = Vector3.zero;
        private Quaternion rotfix = Quaternion.identity;
        /// <summary>
        /// Zero until the first gyro sample, which PosePredictor treats as "no previous
        /// measurement".
        /// </summary>
        private float timestamp;

        /// <summary>
        /// Yaw offset in degrees, added to the Euler Y angle in Update.
        /// </summary>
        private float compassOrientationDeltaY;
        private CompassController compass;

        void OnEnable() {
            if (useCompass) {
                compass = gameObject.aEx_GetOrAddComponent<CompassController>();
                compass.OnCompassSamplingUpdate += onCompassCallback;
            }
        }

        void OnDisable() {
            if (useCompass) {
                compass.OnCompassSamplingUpdate -= onCompassCallback;
            }
        }

        void Start() {
            if (OnRotation == null) {
                OnRotation = new UnityEventQuaternion();
            }

            // Taken as the initial orientation, and its screen rotation is applied at once.
            lastOrientation = Screen.orientation;
            setScreenTransform(lastOrientation);

            compFilter = new ComplementaryFilter(kFilter);
            posePredictor = new PosePredictor(predictionTimeInSec);

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // The current Unity activity is passed to the sensor controller's init call.
            AndroidJavaObject player = (AndroidJavaObject)jc.GetStatic<AndroidJavaObject>("currentActivity");

            //init sensor controller with name of this game object and desired update rate in microseconds
            AndroidJavaClass jc2 = new AndroidJavaClass("com.zenterio.androidutils.AndroidSensorController");
            AndroidJavaObject player2 = (AndroidJavaObject)jc2.CallStatic<AndroidJavaObject>("instance");
            player2.Call("init", new object[] { gameObject.name, updateRateInMicroSec, player });

            setup();
        }

        void Update() {
            ScreenOrientation curOrientation = Screen.orientation;
            if (curOrientation != lastOrientation) {
                setScreenTransform(curOrientation);
                lastOrientation = curOrientation;
            }

            Quaternion attitude = getCurrentOrientation();
            if (useCompass) {
                // The offset is added after the flips. Example: yaw 350 plus offset 20 gives 370,
                // which Quaternion.Euler treats as 10.
                Vector3 euler = attitude.eulerAngles + new Vector3(0, compassOrientationDeltaY, 0);
                OnRotation.Invoke(Quaternion.Euler(euler));
            } else {
                OnRotation.Invoke(attitude);
            }
        }

        private void setup() {
            if (GetComponent<Camera>() != null) {
                RotationFuser fuser = GetComponent<RotationFuser>();
                if (fuser == null) {
                    //attach to camera by default
                    Transform targetTransform = gameObject.transform;
                    OnRotation.AddListener(delegate(Quaternion rot) {
                        targetTransform.rotation = rot;
                    });
                    Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the camera's transform");
                } else {
                    OnRotation.AddListener(fuser.OnGyroRotationUpdate);
                }
            } else {
                Debug.LogWarning("The PosePredictingGyroController component is not attached to camera, is this intended?");
            }
        }

        public Quaternion getCurrentOrientation() {
            // The handedness conversion and flips run after the screen roll has been applied.
            return fix(getOrientation(), flipXAxis, flipYAxis, flipZAxis);
        }

        private Quaternion getOrientation() {
            Quaternion compFilterQ = compFilter.getOrientation();
            // Prediction uses the gyro vector and timestamp of the most recent sample, not the
            // time of this frame.
            Quaternion predictedQ = posePredictor.getPrediction(compFilterQ, gyro, timestamp);

            // Convert from filter space to Unity space:
            // - Turn 90 degrees around X-axis
            Quaternion unityQ = filterToWorldQ * predictedQ;

            // Account for screen rotation.
            unityQ *= worldToScreenQ;

            return unityQ;
        }

        private Quaternion fix(Quaternion q, bool flipXAxis, bool flipYAxis, bool flipZAxis) {
            if (flipXAxis || flipYAxis || flipZAxis) {
                Vector3 euler = new Quaternion(q.x, q.y, -q.z, -q.w).eulerAngles;
                return Quaternion.Euler(
                    flipXAxis ? -euler.x : euler.x,
                    flipYAxis ? -euler.y : euler.y,
                    flipZAxis ? -euler.z : euler.z);
            } else {
                return new Quaternion(q.x, q.y, -q.z, -q.w);
            }
        }

        private void setScreenTransform(ScreenOrientation newOrientation) {
            // Reset to identity so that any orientation not listed, such as an unknown one, gets
            // no roll.
            worldToScreenQ = new Quaternion(0, 0, 0, 1);

            switch (newOrientation) {
                case ScreenOrientation.Portrait:
                    break;
                case ScreenOrientation.LandscapeLeft:
                    //changed from 90 to -90, but cant test if +90 change changes stuff
                    worldToScreenQ = Quaternion.Euler(0, 0, -(90));
                    break;
                case ScreenOrientation.LandscapeRight:
                    //changed from -90 to 90, but cant test if -90 change changes stuff
                    worldToScreenQ = Quaternion.Euler(0, 0, 90);
                    break;
                case ScreenOrientation.PortraitUpsideDown:
                    worldToScreenQ = Quaternion.Euler(0, 0, 180);
                    break;

            }
        }

        /// <summary>
        /// Receive updates from java (async)
        /// </summary>
        /// <param name="msg">3D vector of the acceleration as string</param>
        public void onAccelCallback(string msg) {
            string[] splits = msg.Split('#');
            // Accelerometer components are negated while gyro components are not; for example,
            // "1#2#3" becomes (-1, -2, -3).
            compFilter.addAccelMeasurement(new Vector3(-float.Parse(splits[0]), -float.Parse(splits[1]), -float.Parse(splits[2])), Time.realtimeSinceStartup);
        }

        /// <summary>
        /// Receive updates from java (async)
        /// </summary>
        /// <param name="msg">3D vector of the gyroscope as string</param>
        public void onGyroCallback(string msg) {
            string[] splits = msg.Split('#');
            // Kept for PosePredictor, which needs both the axis and the rate of the latest
            // rotation.
            gyro = new Vector3(float.Parse(splits[0]), float.Parse(splits[1]), float.Parse(splits[2]));
            compFilter.addGyroMeasurement(new Vector3(float.Parse(splits[0]), float.Parse(splits[1]), float.Parse(splits[2])), Time.realtimeSinceStartup);
            // Updated after the filter call so that the predictor compares against this sample's
            // arrival time.
            timestamp = Time.realtimeSinceStartup;
        }

        public void onCompassCallback(float orientationDeltaY) {
            // Only stored here; it takes effect on the next Update.
            compassOrientationDeltaY = orientationDeltaY;
        }

        private float getAngle(float angle) {
            if (angle > 359.9f) {
                return angle - 360f;
            }
            return angle;
        }
    }
}
