/*
 * Pans the camera over the horizontal XZ plane while the chosen mouse button is held and fewer
 * than two touches are down, then clamps it to a box set by setBounds. The box is centered on the
 * position captured in Start, so setBounds has to run after Start; for a start of (0,1,0),
 * setBounds(4, 2) allows x from -2 to 2 and z from -1 to 1. Each step's speed grows with the field
 * of view.
 */
using UnityEngine;
using UnityEngine.UI;

/**
 * Notes and assumptions:
 * 
 * - cam must always be at Vector3(0, 1, 0) + local rotation must always be at (90, 0, 0)
 * - further readings:
 * 	~ http://gamedev.stackexchange.com/questions/93127/one-touch-to-move-the-camera-and-disable-the-movement-camera-by-an-another-touch
 * 	~ https://unity3d.com/de/learn/tutorials/topics/mobile-touch/pinch-zoom?playlist=30089
 * 
 */
public class MoveCamByDrag : MonoBehaviour {
	private const float SENSITIVITY_DESKTOP = 0.04f;
	private const float SENSITIVITY_ANDROID = 0.02f;
	private Camera cam;
	[Range(1,3)]
	public int dragMouseButton;

	public float dragSensitivity = SENSITIVITY_DESKTOP;

	private Vector3 initalPos;

	private Vector3
		lowerBounds;

	private Vector3
		upperBounds,
		origin;

	private void OnEnable() {
		cam = GetComponent<Camera>();

	}

	void Start() {
		
		initalPos = this.transform.position;
	}

	public void setBounds(float x, float y) {
		// Until this is called both bounds are zero vectors, so checkBounds pins x and z to 0.
		lowerBounds = initalPos - new Vector3(x / 2, 0, y / 2);
		upperBounds = initalPos + new Vector3(x / 2, 0, y / 2);
	}

	void LateUpdate() {


		if (Input.touchCount < 2 && Input.GetMouseButton(dragMouseButton)) {//only one finger to move cam
			move();
			checkBounds();
			
		}

	}

	void move() {

		float fov = cam.fieldOfView;
		Vector3 delta = new Vector3(0,0,0);
		delta.x -= Input.GetAxis("Mouse X") * dragSensitivity;
		delta.z -= Input.GetAxis("Mouse Y") * dragSensitivity;

		Vector3 from = transform.position;
		Vector3 to = from;
		to.x += delta.x;
		to.z += delta.z;

		if (from != to) {
			// The step length is deltaTime * sensitivity * fieldOfView, so a wider view pans
			// faster for the same mouse motion.
			transform.position = Vector3.MoveTowards(from, to, Time.deltaTime * dragSensitivity * fov);
		}
	}

	void checkBounds() {
		Vector3 newCamPosition = this.transform.position;

		newCamPosition.x = Mathf.Clamp(newCamPosition.x, lowerBounds.x, upperBounds.x);
		newCamPosition.z = Mathf.Clamp(newCamPosition.z, lowerBounds.z, upperBounds.z);
		this.transform.position = newCamPosition;
	}

}
