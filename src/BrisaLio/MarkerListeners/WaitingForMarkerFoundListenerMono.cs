/*
 * Keeps an object floating in front of the main camera until a marker report arrives. It then runs
 * a one-off callback, forwards the pose to redirectChild and disables itself, which stops Update.
 */
using System;
using UnityEngine;

namespace BrisaLio.MarkerListeners
{
    internal class WaitingForMarkerFoundListenerMono : MonoBehaviour, BrisaLio.MarkerListener
    {

        public MarkerListener redirectChild;
        public Action markerFoundFirstTimeCallback;

        private Transform camTransform;

        public void onMarkerFound(Vector3 markerWorldPos, Quaternion markerWorldRot, float markerWorldScale)
        {

            // Unity's overloaded equality makes a destroyed component compare equal to null, so
            // late reports are logged and dropped.
            if (this == null)
            {
                Debug.LogError("Marker tracker still active and informing listener which was destroyed (did you forget to disable the marker tracker?)");
                return;
            }

            if (this.enabled && markerFoundFirstTimeCallback!=null)
            {
                markerFoundFirstTimeCallback();
            }

            redirectChild.onMarkerFound(markerWorldPos, markerWorldRot, markerWorldScale);



            this.enabled = false;
        }

        public void OnEnable()
        {
            // Needs a camera tagged MainCamera whenever the component is enabled.
            camTransform = Camera.main.transform;
        }

        public void Update()
        {
            Vector3 camPos = camTransform.position;
            transform.position = camPos + camTransform.forward.normalized * 2.0f;
            transform.LookAt(camPos);
            this.transform.Rotate(314.0f, 0, 190);
        }

    }
}
