/*
 * Moves the object along z while exactly two fingers touch, adding both fingers' drag deltas and
 * their toward-center signs, so fingers moving in opposite senses cancel. The reference center
 * moves when the second finger lands and returns to the screen middle when that finger lifts.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    public class TwoFingerDragOnZ : MonoBehaviour
    {
        public Vector2 screenCenter;

        public float zMoveSpeed = 0.005f;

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
            if (Input.touchCount == 2)
            {
                var firstTouch = Input.GetTouch(0);
                var secondTouch = Input.GetTouch(1);
                var deltaPosition = TouchHelper.getCurrentDragDelta(firstTouch) + TouchHelper.getCurrentDragDelta(secondTouch);
                var pos = transform.position;
                int direction = TouchHelper.getFingerIsMovingTowardsCenterDirection(screenCenter, firstTouch)
                                + TouchHelper.getFingerIsMovingTowardsCenterDirection(screenCenter, secondTouch);
                pos.z += Math.Abs(deltaPosition) * zMoveSpeed * direction;
                transform.position = pos;

                if (secondTouch.phase == TouchPhase.Began)
                {
                    // Each finger's offset from the center is added twice: with center (540,960),
                    // fingers at (440,960) and (640,960) cancel and the center stays; both fingers
                    // at (540,1060) move it to (540,560).
                    screenCenter += 2 * (screenCenter - firstTouch.position) + 2 * (screenCenter - secondTouch.position);
                }

                if (secondTouch.phase == TouchPhase.Ended)
                {
                    resetScreenCenter();
                }
            }
        }
    }
}
