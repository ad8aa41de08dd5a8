using UnityEngine;

namespace ObteTia
{
	// Keeps the object (a sprite or mesh) sizeOnScreen pixels large whatever the camera's distance and
	// zoom, but never larger than maxScaleFactor times its first scale.
	public class LockToScreenSize : MonoBehaviour
	{
		public float sizeOnScreen = 100f;
		public float maxScaleFactor = 1f;
		private float firstScale = -1f;

		public void setFirstScale(float scale)
		{
			firstScale = scale;
		}

		public void LateUpdate()
		{
			resize();
		}

		public void resize()
		{
			var cam = Camera.main;
			var r = GetComponent<Renderer>();
			if (cam == null || r == null) return;
			if (firstScale <= 0) firstScale = transform.localScale.x;
			float scale = transform.localScale.x;
			float worldSize = Mathf.Max(r.bounds.size.x, r.bounds.size.y);
			if (worldSize <= 0 || scale <= 0) return;
			float pixelsPerUnit;
			if (cam.orthographic)
			{
				pixelsPerUnit = Screen.height / (2f * cam.orthographicSize);
			}
			else
			{
				float depth = Mathf.Max(0.01f, Vector3.Dot(transform.position - cam.transform.position, cam.transform.forward));
				pixelsPerUnit = Screen.height / (2f * depth * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad));
			}
			float newScale = Mathf.Min(scale * sizeOnScreen / (worldSize * pixelsPerUnit), firstScale * maxScaleFactor);
			transform.localScale = new Vector3(newScale, newScale, newScale);
		}
	}
}
