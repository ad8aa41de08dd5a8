/*
 * Drags the object with the mouse at its current screen depth, keeping any axes that are not
 * allowed fixed, and turns off MoveCamByDrag on the main camera until the button is released. On
 * press, the offset between object and cursor is stored so the grabbed point stays under the
 * cursor. The Obsolete attribute's error flag makes any reference to this type fail to compile.
 */
using System;
using UnityEngine;

/**
 * @Deprecated
 */
[Obsolete("Not necessary anymore", true)]
public class MoveGameObjectByDrag : MonoBehaviour {
	public bool allowXdrag = true;
	public bool allowYdrag = true;
	public bool allowZdrag = true;
	public const float longPressMinTimeInS = 0.1f;
	public const float longPressMaxDragDelta = 0.02f;
	private float timeStart;
	private Vector3 startPos;
	Vector3 screenPos;
	Vector3 dist;
	Vector3 fixedCoordinates;
	MoveCamByDrag camMove;
	private bool isEnabled = false;
	void Start() {
		camMove = Camera.main.GetComponent<MoveCamByDrag>();
	}

	void OnEnable() {
		isEnabled = true;
	}
	void OnDisable() {
		isEnabled = false;
	}

	public void manualOnMouseDown() {
		timeStart = Time.realtimeSinceStartup;
		startPos = this.gameObject.transform.position;

		if (camMove != null) {
			camMove.enabled = false;
		}
		screenPos = Camera.main.WorldToScreenPoint(gameObject.transform.position);
		// The cursor is projected at the object's own depth, so the stored offset keeps the grab
		// point, not the object's pivot, under the cursor.
		dist = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z));
		if (!allowXdrag || !allowYdrag || !allowZdrag) {
			// Only the locked axes' values matter here; the others are set to 0 and are never
			// read.
			fixedCoordinates = new Vector3(allowXdrag ? 0 : this.gameObject.transform.position.x,
				allowYdrag ? 0 : this.gameObject.transform.position.y,
				allowZdrag ? 0 : this.gameObject.transform.position.z);
		}

	}

	void OnMouseDown() {
		if (isEnabled) {
			manualOnMouseDown();
		}
	}

	void OnMouseDrag() {
		if (isEnabled) {
			Vector3 vec = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPos.z);
			var cursorPositionOfProduct = Camera.main.ScreenToWorldPoint(vec) + dist;
			if (!allowXdrag || !allowYdrag || !allowZdrag) {
				cursorPositionOfProduct = new Vector3(allowXdrag ? cursorPositionOfProduct.x : fixedCoordinates.x,
					allowYdrag ? cursorPositionOfProduct.y : fixedCoordinates.y,
					allowZdrag ? cursorPositionOfProduct.z : fixedCoordinates.z);
			}

			transform.position = cursorPositionOfProduct;

		}
	}

	void OnMouseUp() {
		if (isEnabled) {
			if (camMove != null) {
				// The camera drag is turned back on only while this component is enabled, which
				// also gates the press that turned it off.
				camMove.enabled = true;
			}
		}
	}

}
