/*
 * Sits on the movable cube and holds one target position and a one-shot callback. Each frame it
 * calls the callback once the cube is within minDistance of the target. It also adds the gesture
 * component for a gesture id, plus the xy dragger for every id except 5.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    class MovableObjManager : MonoBehaviour
    {
		Vector3 currentTargetPos;
		Action onPosReached;
		public float minDistance = 0.15f;

		internal void setNewTargetPos(Vector3 currentTargetPos, Action onPosReached)
		{
			this.currentTargetPos = currentTargetPos;
			this.onPosReached = onPosReached;
		}

		public void Update()
		{
			if (onPosReached != null)
			{
				var distance = currentTargetPos - transform.position;
				// With the default 0.15 world units, a cube 0.1 from the target counts as having
				// reached it.
				if (distance.magnitude < minDistance)
				{
					// Cleared before the call because the callback itself sets the next target and
					// callback; clearing afterwards would wipe the new one.
					var valueForCallback1 = onPosReached;
					onPosReached = null;
					valueForCallback1();
				}
			}
		}

		internal void setupForGestureMode(int currentGesture)
		{
			if (currentGesture != 5) // no need for one nothing moves when one finger is down on touch screen 
			{
				gameObject.aEx_GetOrAddComponent<DragableObjectNewEventSystem>();
			}
			switch (currentGesture)
			{
				case 1:
					gameObject.aEx_GetOrAddComponent<TwoFingerDragOnZ>();
					break;
				case 2:
					gameObject.aEx_GetOrAddComponent<MoveOnZViaPinch>();
					break;
				case 3:
					gameObject.aEx_GetOrAddComponent<LongPressOnFingerSwitcher>();
					break;
				case 4:
					// Mode 4 makes the z dragger read the second finger and act only while two
					// fingers touch.
					gameObject.aEx_GetOrAddComponent<OneFingerDragOnZ>().secondFingerMustBePresent = true; 
					break;
				case 5:
					gameObject.aEx_GetOrAddComponent<OneFingerDragOnXYZ>();
					break;
				case 6:
					gameObject.aEx_GetOrAddComponent<DirectionalOneFingerDragOnZ>();
					break;
				case 7:
					gameObject.aEx_GetOrAddComponent<DirectionalTwoFingerDragOnZ>(); 
					break;
				default:
                     // Ids outside 1 to 7 only log the value, leaving the object with just the xy
                     // dragger.
                     Debug.LogError("currentGesture="+currentGesture);
					break;
			}
		}
    }
}
