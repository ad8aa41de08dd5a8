/*
 * Moves the object along z with one finger, signing the absolute drag delta by whether that finger
 * heads toward a reference center. With secondFingerMustBePresent it acts only while two fingers
 * touch and reads the second touch, index 1, so one finger can hold while the other drags. Without
 * the flag, exactly one touch is needed.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    public class OneFingerDragOnZ : MonoBehaviour
    {
        public bool secondFingerMustBePresent;

        public float zMoveSpeed = 0.02f;
        public Vector2 screenCenter;

        public void OnEnable()
        {
            resetScreenCenter();
        }

        private void resetScreenCenter()
        {
            screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        }


        public void Update()
        {
            if (!secondFingerMustBePresent && Input.touchCount == 1)
            {
                moveOnZViaFinger(0);
            }
            else if (secondFingerMustBePresent && Input.touchCount == 2)
            {
                moveOnZViaFinger(1);
            }
        }

        private void moveOnZViaFinger(int fingerIndex)
        {
            var touch = Input.GetTouch(fingerIndex);
            var deltaPosition = TouchHelper.getCurrentDragDelta(touch);
            var pos = transform.position;
            var always1 = TouchHelper.getFingerIsMovingTowardsCenterDirection(screenCenter, touch);
            // With zMoveSpeed 0.02, a delta of 30 and a direction factor of 1 add 0.6 to z.
            pos.z += Math.Abs(deltaPosition) * zMoveSpeed * always1;
            transform.position = pos;
            if (touch.phase == TouchPhase.Began)
            {
                screenCenter += 5 * (screenCenter - touch.position);
            }

            if (touch.phase == TouchPhase.Ended)
            {
                // Ended brings back the true screen center for the next touch.
                resetScreenCenter();
            }
        }
    }
}
