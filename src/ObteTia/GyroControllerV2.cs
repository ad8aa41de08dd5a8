/*
 * Reads the device gyroscope every frame and publishes its attitude as a Unity-space rotation
 * through a UnityEvent. Start creates the event if needed and wires it to a RotationFuser on this
 * object or, failing that, to the user head transform, but only when this object is the main
 * camera. It enables the gyroscope only when the system supports one and no external main camera
 * is active. Update pre-multiplies the attitude by a -90° X turn, converts its handedness,
 * optionally mirrors Euler axes and invokes the event. The type is marked obsolete as an error, so
 * any code that references it fails to compile.
 */
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

namespace ObteTia {

    [System.Obsolete("Use GyroControllerV3 instead", true)]
    public class GyroControllerV2 : MonoBehaviour {

        public UnityEventQuaternion OnRotation;

        [Tooltip("How often the values of the gyroscope should be updated (in seconds)")]
        public float gyroUpdateInterval = 0.001f;

        public bool flipXAxis;
        public bool flipYAxis;
        public bool flipZAxis;
        
        /// <summary>
        /// Pre-multiplied onto every attitude reading in Update, before the handedness conversion
        /// in fix.
        /// </summary>
        private Quaternion baseOrientation = Quaternion.Euler(-90, 0, 0);
        /// <summary>
        /// Set only in setupGyro once the gyroscope is switched on; until then Update publishes
        /// nothing.
        /// </summary>
        private bool gyroEnabled;

        /// <summary>
        /// With createIfNull false, this is a plain GetComponent lookup on the user head object and
        /// yields null when the component is absent.
        /// </summary>
        public static GyroControllerV2 instance(bool createIfNull) {
            if (!createIfNull) {
                return GarroTra.UserHead.gameObject.GetComponent<GyroControllerV2>();
            }
            return GarroTra.UserHead.gameObject.aEx_GetOrAddComponent<GyroControllerV2>();
        }

        private void OnEnable() {
            EventBus.Broadcast("gyro controller enabled");
        }

        private void OnDisable() {
            EventBus.Broadcast("gyro controller disabled");
        }

        private void Start() {
            if (OnRotation == null) {
                OnRotation = new UnityEventQuaternion();
            }
            setupGyro();
            EventBus.Broadcast("gyro controller started", this);
        }

        private void Update() {
            if (!gyroEnabled) {
                return;
            }
            if (OnRotation != null) {
                OnRotation.Invoke(fix(baseOrientation * Input.gyro.attitude, flipXAxis, flipYAxis, flipZAxis));
            }
        }

        private void setupGyro() {
            // Listeners are added only when this is the main camera; elsewhere the event fires
            // with no listener from this class.
            if (transform.gameObject != Camera.main.gameObject) {
                Debug.LogWarning("The GyroController component is not attached to the main camera, is this intended?");
            } else {
                RotationFuser fuser = GetComponent<RotationFuser>();
                if (fuser == null) {
                    //attach to camera by default
                    Transform targetTransform = GarroTra.UserHead.transform;
                    // The lambda captures the user head transform, not this component's transform.
                    OnRotation.AddListener(delegate(Quaternion rot) {
                        targetTransform.rotation = rot;
                    });
                    Debug.LogWarning("Found NO rotation fusion component, will pass rotation values directly to the camera's transform");
                } else {
                    OnRotation.AddListener(fuser.OnGyroRotationUpdate);
                }
            }

            if (SystemInfo.supportsGyroscope && !VRHelper.IsExternalMainCam) {
                Input.gyro.enabled = true;
                Input.gyro.updateInterval = gyroUpdateInterval;
                gyroEnabled = true;
            } else {
                Debug.LogWarning("The current system does not support Gyroscope input, if using the 'Unity Remote' on Desktop restart the scene once");
            }
        }

        /// <summary>
        /// Negating z and w describes the same rotation as negating x and y, which mirrors the gyro
        /// attitude into Unity's left-handed frame. When a flip is set, the converted rotation is
        /// turned into Euler angles and the chosen components are negated; for example, Euler (10,
        /// 30, 0) with flipYAxis gives (10, -30, 0).
        /// </summary>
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
    }
}
