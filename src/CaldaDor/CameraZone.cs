using System;
using UnityEngine;

namespace CaldaDor
{
	// Calls zoneLeft each time the viewer's gaze turns more than maxAngle degrees away from this object.
	public class CameraZone : MonoBehaviour
	{
		public float maxAngle = 45f;
		public Action zoneLeft;
		private bool inZone = true;

		public void Update()
		{
			var cam = Camera.main;
			if (cam == null) return;
			bool nowInZone = Vector3.Angle(cam.transform.forward, transform.position - cam.transform.position) <= maxAngle;
			if (inZone && !nowInZone && zoneLeft != null) zoneLeft();
			inZone = nowInZone;
		}
	}
}
