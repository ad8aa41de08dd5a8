// Moves its object with a pointer drag (event system): in the plane facing the camera, or on the sphere around the camera with keepDistToCam.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ObteTia {
    public class DragableObjectNewEventSystem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
        public bool keepDistToCam;
        public Action onDragEndAction;
        /// <summary>
        /// The object's distance along the camera's view at drag start; kept for the whole drag, so
        /// the object moves in a plane parallel to the screen.
        /// </summary>
        private float depth;
        /// <summary>
        /// Distance from the camera at drag start, used only with keepDistToCam.
        /// </summary>
        private float distToCam;
        /// <summary>
        /// Keeps the grabbed point under the pointer instead of making the object's center jump to
        /// it.
        /// </summary>
        private Vector3 offset;

        public void OnBeginDrag(PointerEventData eventData) {
            var cam = Camera.main;
            if (!enabled || cam == null) return;
            depth = cam.WorldToScreenPoint(transform.position).z;
            distToCam = Vector3.Distance(cam.transform.position, transform.position);
            offset = transform.position - pointOnDepth(cam, eventData.position);
        }

        public void OnDrag(PointerEventData eventData) {
            var cam = Camera.main;
            if (!enabled || cam == null) return;
            var p = pointOnDepth(cam, eventData.position) + offset;
            if (keepDistToCam) {
                // Pushes the point back onto the sphere: at a start distance of 2 and a point 2.5
                // away, it moves to 2 along the same direction.
                p = cam.transform.position + (p - cam.transform.position).normalized * distToCam;
            }
            transform.position = p;
        }

        public void OnEndDrag(PointerEventData eventData) {
            // The callback runs only while the component is enabled.
            if (enabled && onDragEndAction != null) onDragEndAction();
        }

        private Vector3 pointOnDepth(Camera cam, Vector2 screenPos) {
            // With z as the depth along the view, every pointer position maps onto the same plane.
            return cam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, depth));
        }
    }
}
