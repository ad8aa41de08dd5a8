/*
 * Moves the object along z while exactly two fingers touch the screen, summing both fingers' drag
 * deltas and their toward-or-away-from-center signs. The signs are added, so if one finger
 * approaches the center while the other leaves it they cancel and the object stays put. If both
 * agree, the step is doubled.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    public class DirectionalTwoFingerDragOnZ : MonoBehaviour
    {
        public float zMoveSpeed = 0.02f;

        public Vector2 screenCenter;

        public void OnEnable()
        {
            screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        }

        public void Update()
        {
            if (Input.touchCount == 2)
            {
                var deltaPosition = TouchHelper.getCurrentDragDelta(0) + TouchHelper.getCurrentDragDelta(1);
                var pos = transform.position;
                // Each finger gives 1 or -1, so the sum is -2, 0 or 2.
                int direction = getFingerIsMovingTowardsCenterDirection(screenCenter, 0) + getFingerIsMovingTowardsCenterDirection(screenCenter, 1);
                pos.z += Math.Abs(deltaPosition) * zMoveSpeed * direction;
                transform.position = pos;
            }
        }

        static int getFingerIsMovingTowardsCenterDirection(Vector2 centerPos, int fingerId)
        {
            var touch = Input.GetTouch(fingerId);
            var touchPos = touch.position;
            var vec = (centerPos - touchPos);
            var angle = MathExtensions.AngleTo(vec, touch.deltaPosition);
            // Counts as moving toward the center only for angles strictly between 0 and 90 or
            // between 270 and 360; exactly 0, 90, 270 and everything from 90 to 270 give -1.
            bool movesTo = angle > 0 && angle < 90 || angle > 270 && angle < 360;
            int direction = movesTo ? 1 : -1;
            return direction;
        }
    }
}
