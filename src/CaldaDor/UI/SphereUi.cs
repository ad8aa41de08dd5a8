using System.Collections.Generic;
using UnityEngine;

namespace CaldaDor.UI
{
	// Places objects on a sphere around this object (keep it at the viewer with StayAtCamera): rows of
	// up to itemsPerRow around the viewer, facing the viewer, spaced by the size their
	// SpherePlacingLogic wrappers give (the wrappers may arrive later, e.g. with a thumbnail).
	public class SphereUi : MonoBehaviour
	{
		public int itemsPerRow = 10;
		public float rowAngle = 25f;
		private readonly List<GameObject> items = new List<GameObject>();

		public void createSphereUi(Queue<GameObject> toPlaceOnSphere)
		{
			items.Clear();
			while (toPlaceOnSphere.Count > 0)
			{
				var go = toPlaceOnSphere.Dequeue();
				go.transform.SetParent(transform, false);
				items.Add(go);
			}
			LateUpdate();
		}

		public void LateUpdate()
		{
			items.RemoveAll(go => go == null);
			if (items.Count == 0) return;
			float size = 0;
			foreach (var go in items)
			{
				var p = go.GetComponentInChildren<SpherePlacingLogic>();
				if (p != null) size = Mathf.Max(size, p.size);
			}
			if (size <= 0) size = SpherePlacingLogic.DEFAULT_SIZE;
			int perRow = Mathf.Min(itemsPerRow, items.Count);
			int rows = (items.Count + perRow - 1) / perRow;
			// the circumference holds a row with a quarter of an item between neighbours
			float radius = Mathf.Max(size * 2f, perRow * size * 1.25f / (2f * Mathf.PI));
			for (int i = 0; i < items.Count; i++)
			{
				float pitch = (i / perRow - (rows - 1) / 2f) * rowAngle;
				var dir = Quaternion.Euler(pitch, i % perRow * 360f / perRow, 0) * Vector3.forward;
				items[i].transform.localPosition = dir * radius;
				items[i].transform.localRotation = Quaternion.LookRotation(dir);
			}
		}
	}
}
