// The user's head: the main camera that sensors, zoom and tracking turn and move, with the AR background plane as its child.
using UnityEngine;

namespace GarroTra {
	public static class UserHead {
		// Distance of the AR background plane in front of the camera.
		public static float distOfCamToBg = 100f;
		static GameObject cam, bg;
		static float camHorizontalFov = -1;

		public static GameObject gameObject { get { return mainCamera; } }
		public static Transform transform { get { return mainCamera.transform; } }

		// The scene's main camera, else a new one tagged MainCamera.
		public static GameObject mainCamera {
			get {
				if (cam == null) {
					var c = Camera.main;
					if (c != null) {
						cam = c.gameObject;
					} else {
						cam = new GameObject("Main Camera");
						cam.tag = "MainCamera";
						cam.AddComponent<Camera>();
					}
				}
				return cam;
			}
		}

		public static GameObject arBackground {
			get {
				if (bg == null) {
					bg = new GameObject("ArBackground");
					bg.transform.SetParent(mainCamera.transform, false);
				}
				return bg;
			}
		}

		public static bool hasArBackgroundCreated() {
			return bg != null;
		}

		// Sets the cameras' vertical field of view so that they show hFov horizontally, and returns it.
		public static float updateRightEyeFow(float hFov) {
			var c = mainCamera.GetComponent<Camera>();
			if (hFov > 0) {
				c.fieldOfView = 2 * Mathf.Atan(Mathf.Tan(hFov * Mathf.Deg2Rad / 2) / c.aspect) * Mathf.Rad2Deg;
			}
			return c.fieldOfView;
		}

		// Remembers the real camera's horizontal field of view and gives it to the virtual cameras.
		public static void initUserHead(float hFov) {
			camHorizontalFov = hFov;
			resetVirtualCamFovs();
		}

		public static void resetVirtualCamFovs() {
			if (camHorizontalFov > 0) {
				updateRightEyeFow(camHorizontalFov);
			} else {
				mainCamera.GetComponent<Camera>().fieldOfView = 60f;
			}
		}
	}
}
