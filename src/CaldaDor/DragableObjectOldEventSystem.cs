using UnityEngine;

namespace ObteTia
{
	// Moves its object with the mouse or finger, old input style: OnMouseDown (from the engine or sent
	// by SendMessage) grabs it, then it follows the pointer at its depth until the button is released.
	// With allowYdrag false it keeps its height.
	public class DragableObjectOldEventSystem : MonoBehaviour
	{
		public bool allowYdrag = true;
		private bool dragging;
		private float depth;
		private Vector3 offset;

		public void OnMouseDown()
		{
			var cam = Camera.main;
			if (!enabled || cam == null) return;
			depth = cam.WorldToScreenPoint(transform.position).z;
			offset = transform.position - pointerPoint(cam);
			dragging = true;
		}

		public void Update()
		{
			var cam = Camera.main;
			if (!dragging || cam == null) return;
			if (!Input.GetMouseButton(0))
			{
				dragging = false;
				return;
			}
			var p = pointerPoint(cam) + offset;
			if (!allowYdrag) p.y = transform.position.y;
			transform.position = p;
		}

		public void OnDisable()
		{
			dragging = false;
		}

		private Vector3 pointerPoint(Camera cam)
		{
			return cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, depth));
		}
	}
}
