/*
 * Moves the object with one finger along a single axis given by movementAxis, which the HUD's X, Y
 * and Z buttons set through ModelController. For an axis without a z part, the signed drag delta
 * moves the object directly. For an axis with a z part, the absolute delta is signed by whether
 * the finger heads toward the reference center.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    public class OneFingerDragOnXYZ : MonoBehaviour
    {
        public Vector2 screenCenter;

        /// <summary>
        /// Negative, so in the x/y branch the object moves against the sign of the drag delta; the
        /// z branch uses -moveSpeed, a positive factor.
        /// </summary>
        public float moveSpeed = -0.01f;

        public Vector3 movementAxis = Vector3.forward;

        public void OnEnable()
        {
            resetScreenCenter();
        }

        void resetScreenCenter()
        {
            screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        }

        public void Update()
        {
            if (Input.touchCount == 1)
            {
                var deltaDirection = TouchHelper.getCurrentDragDelta(0);
                
                var pos = transform.position;

                var touch = Input.GetTouch(0);
                // Any axis with a nonzero z part takes the center-based branch; Vector3.forward
                // does, while right and up do not.
                if (movementAxis.z == 0)
                {
                    pos += deltaDirection * moveSpeed * movementAxis;
                }
                else
                {
                    pos += Math.Abs(deltaDirection) * -moveSpeed * movementAxis
                           * TouchHelper.getFingerIsMovingTowardsCenterDirection(screenCenter, touch);
                }

                transform.position = pos;

                if (touch.phase == TouchPhase.Began)
                {
                    // On a touch's first frame the reference center is pushed five times its
                    // offset beyond the finger, away from it.
                    screenCenter += 5 * (screenCenter - touch.position);
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    resetScreenCenter();
                }
            }
        }
    }
}
