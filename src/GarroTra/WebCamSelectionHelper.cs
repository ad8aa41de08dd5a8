// Chooses the device camera and gives the AR background the intrinsics of the camera.
using UnityEngine;

namespace GarroTra {
	public static class WebCamSelectionHelper {
		// Horizontal view angle of a common webcam, used when the camera reports none.
		const float DEFAULT_HORIZONTAL_FOV = 60f;

		// The camera with this id, else the first back-facing one, else the first; null without cameras.
		public static WebCamTexture getBestCamera(int reqWidth, int reqHeight, int reqFps, int camId) {
			var devices = WebCamTexture.devices;
			if (devices.Length == 0) {
				Debug.LogError("No camera found");
				return null;
			}
			int id = camId >= 0 && camId < devices.Length ? camId : 0;
			if (camId < 0) {
				for (int i = devices.Length - 1; i >= 0; i--) {
					if (!devices[i].isFrontFacing) id = i;
				}
			}
			return new WebCamTexture(devices[id].name, reqWidth, reqHeight, reqFps);
		}

		public static int getCamIdForCam(WebCamTexture cam) {
			var devices = WebCamTexture.devices;
			for (int i = 0; i < devices.Length; i++) {
				if (cam != null && devices[i].name == cam.deviceName) return i;
			}
			return -1;
		}

		// The vertical angle and native frame size are left to be derived from the frames.
		public static void loadKnownCamIntrinsics(ARBackground bg) {
			bg.setFovFallbackValues(DEFAULT_HORIZONTAL_FOV, -1, -1, -1);
		}
	}
}
