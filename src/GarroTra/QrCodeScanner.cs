// Reads QR codes from the device camera's frames with ZXing and broadcasts each code found as "qrMarkerFound".
using UnityEngine;
using ZXing;
using ZXing.Common;

namespace GarroTra {
	public class QrCodeScanner : MonoBehaviour {
		public const string EVENT_QR_MARKER_FOUND = "qrMarkerFound";
		public float scanIntervalInSec = 0.5f;
		/// <summary>
		/// float.MinValue makes the first Update scan at once.
		/// </summary>
		float lastScan = float.MinValue;
		/// <summary>
		/// Limited to QR codes, with TryHarder and AutoRotate trading speed for finding codes; one
		/// reader is reused for every scan.
		/// </summary>
		readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric {
			AutoRotate = true,
			Options = new DecodingOptions { PossibleFormats = new[] { BarcodeFormat.QR_CODE }, TryHarder = true }
		};

		public static QrCodeScanner instance(bool createIfNull = true) {
			var go = UserHead.gameObject;
			return createIfNull ? go.aEx_GetOrAddComponent<QrCodeScanner>() : go.GetComponent<QrCodeScanner>();
		}

		void Update() {
			// lastScan is set only once a camera is active, so a missing camera is checked again
			// on every frame rather than every interval.
			if (Time.time - lastScan < scanIntervalInSec) return;
			var cam = WebCamSource.instance(false);
			if (cam == null || !cam.isActiveAndEnabled) return;
			lastScan = Time.time;
			var pixels = cam.getColorPixels();
			int w = (int)ARBackground.frameWidth, h = (int)ARBackground.frameHeight;
			// Skips frames whose pixel count does not match the frame size, e.g. 640×480 must give
			// exactly 307200 pixels.
			if (pixels == null || w <= 0 || pixels.Length != w * h) return;
			var result = decode(pixels, w, h);
			if (result != null) {
				// Sent with the Result and this scanner, so only listeners taking two fitting
				// arguments are called.
				EventBus.Broadcast(EVENT_QR_MARKER_FOUND, result, this);
			}
		}

		// Frames start with the bottom row; the luminance image starts with the top row.
		public Result decode(Color32[] pixels, int width, int height) {
			var lum = new byte[width * height];
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					var c = pixels[y * width + x];
					// Integer form of the 0.299/0.587/0.114 luminance weights: white (255,255,255)
					// gives 255000 / 1000 = 255. Row y goes to row height-1-y, so the bottom row
					// ends up last.
					lum[(height - 1 - y) * width + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
				}
			}
			// Decode returns null when no QR code is found in the frame.
			return reader.Decode(new RGBLuminanceSource(lum, width, height, RGBLuminanceSource.BitmapFormat.Gray8));
		}
	}
}
