using UnityEngine;

namespace CaldaDor
{
	// Shows a sheet (floorplan) of the tour this object belongs to, with its hotspots, on this object.
	// Once running (from its first frame on) or enabled again, it shows the sheet of the active slide,
	// unless showFloorplan chose one. Destroying the object closes the sheet.
	public class ALFloorplanViewer : MonoBehaviour
	{
		private bool started, chosen;

		public void Start()
		{
			started = true;
			if (!chosen) showActiveFloorplan();
		}

		public void OnEnable()
		{
			if (started) showActiveFloorplan();
		}

		public void showFloorplan(Slide floorplanSlide)
		{
			chosen = true;
			var holo = GetComponentInParent<Holobuilder>();
			if (holo != null) holo.showActiveFloorplan(gameObject, floorplanSlide);
		}

		private void showActiveFloorplan()
		{
			var holo = GetComponentInParent<Holobuilder>();
			if (holo != null) holo.showActiveFloorplan(gameObject);
		}
	}
}
