using UnityEngine;

namespace CaldaDor
{
	// Keeps this object at the main camera's position (not its rotation), so what is around it stays
	// centred on the viewer.
	public class StayAtCamera : MonoBehaviour
	{
		public void LateUpdate()
		{
			var cam = Camera.main;
			if (cam != null) transform.position = cam.transform.position;
		}
	}
}
