using UnityEngine;

namespace CaldaDor
{
	// Keeps the radial menu on this object floating in front of the viewer, below the line of sight
	// (look down to see it), turning with the viewer's heading and facing the viewer.
	public class FlyingMenuController : MonoBehaviour
	{
		public float distance = 2f;
		public float angleBelowHorizon = 50f;

		public void LateUpdate()
		{
			var cam = Camera.main;
			if (cam == null) return;
			var dir = Quaternion.Euler(angleBelowHorizon, cam.transform.eulerAngles.y, 0) * Vector3.forward;
			transform.position = cam.transform.position + dir * distance;
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}
