using RenraVo.SimpleUi;
using UnityEngine;

namespace CaldaDor.UI
{
	// Shows the screens (their outer canvases) of the SimpleUiScreen on this object in world space at fixedPixelSize (zero: the
	// size of their content). With enableFollowCameraLogic it comes back in front of the viewer
	// whenever the viewer looks more than followAngle degrees away.
	public class VrUiConverter : MonoBehaviour
	{
		public Vector2 fixedPixelSize;
		public bool enableFollowCameraLogic = true;
		public float distance = 2f;
		public float followAngle = 45f;
		private bool placed;

		public void LateUpdate()
		{
			var screen = GetComponent<SimpleUiScreen>();
			foreach (var canvas in GetComponentsInChildren<Canvas>())
			{
				if (screen != null && canvas.renderMode != RenderMode.WorldSpace && canvas.transform.parent.GetComponentInParent<Canvas>() == null)
				{
					screen.uiFactory.placeScreenInWorldSpace(canvas.gameObject, 1, true, fixedPixelSize);
				}
			}
			var cam = Camera.main;
			if (!enableFollowCameraLogic || cam == null) return;
			var toUi = transform.position - cam.transform.position;
			if (placed && Vector3.Angle(cam.transform.forward, toUi) <= followAngle) return;
			transform.position = cam.transform.position + cam.transform.forward * distance;
			transform.rotation = Quaternion.LookRotation(cam.transform.forward);
			placed = true;
		}
	}
}
