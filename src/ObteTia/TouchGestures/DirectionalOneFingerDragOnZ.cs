/*
 * Moves the object along z with one finger, but only once the drag's opening direction is judged
 * diagonal; otherwise the xy dragger on the same object keeps handling the finger. Update starts a
 * gesture when exactly one touch appears. It judges the direction once the finger has moved past a
 * distance threshold, and it clears all flags when no touch remains. While a diagonal drag runs,
 * the xy dragger is disabled so the two components do not both move the object, and lifting all
 * fingers enables it again.
 */
using System;
using RenraVo.SimpleUi;
using UnityEngine;

namespace ObteTia.TouchGestures
{
    public class DirectionalOneFingerDragOnZ : MonoBehaviour
    {
        public float zMoveSpeed = 0.015f;
        /// <summary>
        /// Sets the band of |dx/dy| ratios counted as diagonal: with 5 the band is 0.2 to 5, both
        /// exclusive, so a 30° move (ratio about 0.58) is diagonal and a nearly horizontal one
        /// (ratio 10) is not.
        /// </summary>
        public float diagDetectorRatio = 5;
        /// <summary>
        /// Pixel distance from the touch start that must be exceeded before the direction is
        /// judged, so small jitter right after touching does not decide it.
        /// </summary>
        public float minDistBeforeDiagonalEvaluation = 10;

        private Vector2 screenCenter;

        private DragableObjectNewEventSystem xyDragger;

        private Vector2 startPos;
        private bool diagonalDragging;
        /// <summary>
        /// Set once a drag is judged non-diagonal so the check is not repeated for the rest of that
        /// touch; cleared only when all fingers lift.
        /// </summary>
        private bool detectedAsNotDiagonalDrag;

        bool draggingStarted;
        private float startZ;

        public void OnEnable()
        {
            resetScreenCenter();
            // Fetched or added here so it can be switched off during a diagonal drag and on again
            // when the fingers lift.
            xyDragger = gameObject.aEx_GetOrAddComponent<DragableObjectNewEventSystem>();
        }

        void resetScreenCenter()
        {
            // Integer division, so an odd width such as 1081 gives 540.
            screenCenter = new Vector2(Screen.width / 2, Screen.height / 2);
        }

        public void Update()
        {
            // Exactly one touch drives the gesture; two or more touches fall through both branches
            // and leave the state as it is until the count is back to zero or one.
            if (Input.touchCount == 1)
            {
                if (!draggingStarted)
                {
                    onDraggingStarted();
                }
                onDragging();
            }
            else if (Input.touchCount == 0 && draggingStarted)
            {
                onDraggingStoped();
            }
        }

        private void onDraggingStarted()
        {
            draggingStarted = true;
            startPos = Input.GetTouch(0).position;
            startZ = transform.position.z;
        }
                
        private void onDragging()
        {
            // Checked before detection, so the frame in which a diagonal drag is detected does not
            // move the object yet; z motion starts on the next frame.
            if (diagonalDragging)
            {
                dragOnZWithOneFingerV3();
            }

            if (!diagonalDragging)
            {
                if (!detectedAsNotDiagonalDrag)
                {
                    checkIfDiagonalDraggingStarted();
                }
            }
        }

        private void onDraggingStoped()
        {
            draggingStarted = false;
            xyDragger.enabled = true;
            diagonalDragging = false;
            detectedAsNotDiagonalDrag = false;
        }

        void checkIfDiagonalDraggingStarted()
        {
            if (Input.touchCount <= 0)
            {
                return;
            }
            var deltaPosition = Input.GetTouch(0).position - startPos;
            var magnitude = deltaPosition.magnitude;
            if (magnitude > minDistBeforeDiagonalEvaluation)
            {
                // A purely vertical move divides by a zero y and gives infinity, which lies
                // outside the band and counts as non-diagonal; both parts cannot be zero because
                // the magnitude passed the threshold.
                var xyRatio = Math.Abs(deltaPosition.x / deltaPosition.y);
                var minRatio = 1.0f / diagDetectorRatio;
                var maxRatio = diagDetectorRatio;
                var isInDiagonalRange = minRatio < xyRatio && xyRatio < maxRatio;
                if (isInDiagonalRange)
                {
                    xyDragger.enabled = false;
                    diagonalDragging = true;
                }
                else
                {
                    detectedAsNotDiagonalDrag = true;
                }
            }
        }

        void dragOnZWithOneFingerV1()
        {
            var deltaPosition = Input.GetTouch(0).position - startPos;
            var pos = transform.position;
            pos.z = startZ + Math.Abs(deltaPosition.magnitude) * zMoveSpeed;
            transform.position = pos;
        }
        void dragOnZWithOneFingerV3()
        {
            var touch = Input.GetTouch(0);
            var deltaPosition = TouchHelper.getCurrentDragDelta(touch);
            var pos = transform.position;
            var direction = TouchHelper.getFingerIsMovingTowardsCenterDirection(screenCenter, touch);
            // The absolute frame delta is scaled by speed and signed by whether the finger heads
            // toward the reference center, so moving toward it and away from it push z in opposite
            // directions.
            pos.z += Math.Abs(deltaPosition) * zMoveSpeed * direction;
            transform.position = pos;
            if (touch.phase == TouchPhase.Began)
            {
                // On a touch's first frame the center is pushed five times its offset beyond the
                // finger: center (540,960) with the finger at (540,1160) becomes (540,-40).
                screenCenter += 5 * (screenCenter - touch.position);
            }

            if (touch.phase == TouchPhase.Ended)
            {
                // Restores the real screen center once the touch ends.
                resetScreenCenter();
            }
        }

    }
}
