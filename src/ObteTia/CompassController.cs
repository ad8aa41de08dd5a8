// Samples the compass and reports the yaw (degrees) that turns this object's view from its current heading to north.
using System;
using UnityEngine;

namespace ObteTia {
    public class CompassController : MonoBehaviour {
        public Action<float> OnCompassSamplingUpdate;
        public float samplingIntervalInSec = 0.1f;
        private float lastSample = float.MinValue;
        private float lastDelta;

        void OnEnable() {
            Input.compass.enabled = true;
            Input.location.Start();
        }

        void Update() {
            if (Time.time - lastSample < samplingIntervalInSec) return;
            lastSample = Time.time;
            // The view's yaw without the delta sent before, and the yaw that faces north.
            float sensorYaw = transform.eulerAngles.y - lastDelta;
            lastDelta = Mathf.DeltaAngle(sensorYaw, -Input.compass.trueHeading);
            if (OnCompassSamplingUpdate != null) OnCompassSamplingUpdate(lastDelta);
        }
    }
}
