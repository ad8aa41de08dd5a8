using UnityEngine;
using UnityEngine.EventSystems;

namespace CaldaDor
{
	// Lets the user move the object it sits on by dragging it, in the plane facing the camera.
	public class ObjectGrabber : MonoBehaviour, IDragHandler
	{
		public void OnDrag(PointerEventData e)
		{
			var cam = Camera.main;
			if (cam == null) return;
			float dist = Vector3.Distance(cam.transform.position, transform.position);
			var from = cam.ScreenToWorldPoint(new Vector3(e.position.x - e.delta.x, e.position.y - e.delta.y, dist));
			var to = cam.ScreenToWorldPoint(new Vector3(e.position.x, e.position.y, dist));
			transform.position += to - from;
		}
	}
}
