// Side-by-side stereo: the main camera renders the left half of the screen, a right-eye camera beside it the right half.
using UnityEngine;

namespace GarroTra {
	public class StereoView : MonoBehaviour {
		public float eyeDistance = 0.064f;
		/// <summary>
		/// Created on the first enable and kept, so later enables reuse it.
		/// </summary>
		GameObject rightEye;

		public static StereoView instance(bool createIfNull = true) {
			var go = UserHead.mainCamera;
			return createIfNull ? go.aEx_GetOrAddComponent<StereoView>() : go.GetComponent<StereoView>();
		}

		void OnEnable() {
			var main = GetComponent<Camera>();
			if (rightEye == null) {
				// A child of the main camera, so it follows every head movement.
				rightEye = gameObject.aEx_addChild(new GameObject("RightEye"));
				rightEye.AddComponent<Camera>();
			}
			rightEye.SetActive(true);
			var right = rightEye.GetComponent<Camera>();
			// Copies the main camera's settings on each enable; the rect it also copies is
			// overwritten below.
			right.CopyFrom(main);
			// Offset to the right along the main camera's local x axis.
			rightEye.transform.localPosition = new Vector3(eyeDistance, 0, 0);
			rightEye.transform.localRotation = Quaternion.identity;
			// Left eye on the left half, right eye on the right half, both at full height.
			main.rect = new Rect(0, 0, 0.5f, 1);
			right.rect = new Rect(0.5f, 0, 0.5f, 1);
		}

		void LateUpdate() {
			// Only the field of view is kept in sync each frame; other changes to the main camera
			// after enabling are not copied.
			rightEye.GetComponent<Camera>().fieldOfView = GetComponent<Camera>().fieldOfView;
		}

		void OnDisable() {
			// The main camera gets the whole screen back.
			GetComponent<Camera>().rect = new Rect(0, 0, 1, 1);
			if (rightEye != null) rightEye.SetActive(false);
		}
	}
}
