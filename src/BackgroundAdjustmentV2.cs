/*
 * Lets keys shift the parent camera's local x, y or z position, or change its field of view. Tab
 * picks which of the four values is changed. Repeated presses of the same move key grow the step
 * by half each time, up to a cap. Each change starts a coroutine that shows the new value in OnGUI
 * for displayTime seconds.
 */
using UnityEngine;
using System.Collections;
using System;
using RenraVo.SimpleUi.Util;
using GarroTra;
using System.Collections.Generic;

public class BackgroundAdjustmentV2 : MonoBehaviour {
	public float minFov = 5;
	public float maxFov = 120;

	public KeyCode nextOptionKey = KeyCode.Tab;
	public KeyCode moveUpKey = KeyCode.Alpha1;
	public KeyCode moveDownKey = KeyCode.Alpha2;

	GUIStyle style = new GUIStyle();
	string message = string.Empty;
	float displayTime = 1;
	bool showMessage = false;

	static float startSensity = 0.25f;
	static float maxSensity = 30;
	float currentSensitivity = startSensity;
	/// <summary>
	/// Index into options; the starting 3 selects FOV.
	/// </summary>
	int currentOption = 3;
	enum Options {xPos, yPos, zPos, FOV};
	/// <summary>
	/// Last move direction: 1 up, -1 down, 0 after Tab, so the first press after a switch starts at
	/// the base step.
	/// </summary>
	int currDir = 0;

	/// <summary>
	/// Enum values in declared order, so options[i] matches the case numbers used in move.
	/// </summary>
	Options[] options = (Options[]) System.Enum.GetValues(typeof(Options));

	void OnEnable() {
		parentCam = gameObject.aEx_GetParent().GetComponent<Camera>();
		// Font scales with screen width, e.g. 1200 px gives size 100.
		style.fontSize = Screen.width/12;
		style.normal.textColor = Color.yellow;
	}

	UnityEngine.Camera parentCam;

	public static BackgroundAdjustmentV2 instance(bool createIfNull) {
		if (!createIfNull) {
			// Returns null when the component is absent, because nothing is added here.
			return UserHead.arBackground.GetComponent<BackgroundAdjustmentV2>();
		}
		return UserHead.arBackground.aEx_GetOrAddComponent<BackgroundAdjustmentV2>();
	}

	public static void enableCameraAdjustmentIfNeeded(bool forceCamAdjustment) {
		if (forceCamAdjustment || VRHelper.isOdgR7() || VRHelper.isGearVr()) {
			BackgroundAdjustmentV2.instance(true);
		}
	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(nextOptionKey)) {
			ARBackground.instance(false).setEnabled(true);
			currentOption++;
			// Wraps 3 back to 0, so from FOV the next option is xPos.
			currentOption %= options.Length;
			// A zero step changes nothing but shows the current value of the newly picked option.
			move(0);
			currDir = 0;
		} else if (Input.GetKeyDown(moveUpKey)){
			if (currDir == 1) {
				// Growing steps for the same key: 0.25, 0.375, 0.5625 and so on until the 30 cap.
				currentSensitivity *= 1.5f;
			} else {
				currentSensitivity = startSensity;
			}
			if (currentSensitivity > maxSensity) {
				currentSensitivity = maxSensity; 
			}
			move(currentSensitivity);
			currDir = 1;
		} else if (Input.GetKeyDown(moveDownKey)){
			if (currDir == -1) {
				currentSensitivity *= 1.5f;
			} else {
				// The step is negative here, so multiplying by 1.5 grows it toward -30.
				currentSensitivity = -startSensity;
			}
			if (currentSensitivity < -maxSensity) {
				currentSensitivity = -maxSensity; 
			}
			move(currentSensitivity);
			currDir = -1;
		}
	}

	void showText(string msg) {
		StartCoroutine(displayMessage(msg));
	}

	void move(float f) {
		switch (currentOption) {
		case 0:
			parentCam.transform.localPosition += new Vector3(f, 0, 0);
			// Sets this child to the negated camera offset plus the background distance on z,
			// which undoes the camera move for it.
			transform.localPosition = -parentCam.transform.localPosition + new Vector3(0, 0, UserHead.distOfCamToBg);
			showText(options[currentOption] + "="+ parentCam.transform.localPosition);
			break;
		case 1:
			parentCam.transform.localPosition += new Vector3(0, f, 0);
			transform.localPosition = -parentCam.transform.localPosition + new Vector3(0, 0, UserHead.distOfCamToBg);
			showText(options[currentOption] + "="+ parentCam.transform.localPosition);
			break;
		case 2:
			parentCam.transform.localPosition += new Vector3(0, 0, f);
			transform.localPosition = -parentCam.transform.localPosition + new Vector3(0, 0, UserHead.distOfCamToBg);
			showText(options[currentOption] + "="+ parentCam.transform.localPosition);
			break;
		case 3:
			// Clamped to 5..120, so 119 plus 2.5 gives 120.
			parentCam.fieldOfView = Mathf.Clamp(parentCam.fieldOfView + f, minFov, maxFov);
			showText(options[currentOption] + "="+ parentCam.fieldOfView);
			break;
		}
	}

	IEnumerator displayMessage(string msg) {
		message = msg;
		showMessage = true;
		// Each message has its own coroutine, so the first timer to end hides the text even if a
		// later message arrived.
		yield return new WaitForSeconds(displayTime);
		showMessage = false;
	}

	void OnGUI() {
		if (showMessage) {
			GUI.Label(new Rect(10, 10, Screen.width-10, Screen.height-10), message, style);
		}
	}
}
